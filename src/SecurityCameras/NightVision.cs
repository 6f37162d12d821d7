using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace SecurityCameras;

/// <summary>
/// Night vision that works with the game's renderer. A monochrome grade is turned
/// on for the feed cameras only, through their own volume layer, so the day
/// lighting the player sees is left untouched.
/// </summary>
internal static class NightVision
{
    private static Volume _volume;
    private static Volume _boost;
    private static UnityEngine.Rendering.Universal.LiftGammaGain _lgg;
    private static ColorAdjustments _exp;
    private static bool _ready, _failed;
    private static float _nextCheck;
    public static bool On { get; private set; }

    /// <summary>
    /// -1 matches neither 0 nor 1, so the first SetBoost always writes its values.
    /// </summary>
    private static int _boostNight = -1;

    // Makes the camera feeds brighter at night.
    private static void SetBoost(bool night)
    {
        int want = night ? 1 : 0;
        if (_boostNight == want || _lgg == null) return;
        _boostNight = want;
        // The rgb parts stay at 1 to keep the tint neutral, and only the w offset changes between
        // day and night.
        _lgg.lift.Override(new Vector4(1f, 1f, 1f, night ? 0.10f : 0.03f));
        _lgg.gamma.Override(new Vector4(1f, 1f, 1f, night ? 0.50f : 0.18f));
        _lgg.gain.Override(new Vector4(1f, 1f, 1f, night ? 0.45f : 0.15f));
        if (_exp != null) _exp.postExposure.Override(night ? 1.6f : 0.4f);
    }

    private static int _layer = -1;

    private static void Ensure()
    {
        // A failure is permanent, and Ensure is never retried after one.
        if (_ready || _failed) return;
        try
        {
            // A layer without a name, for the camera volume to live on.
            for (int i = 29; i >= 8; i--)
                if (string.IsNullOrEmpty(LayerMask.LayerToName(i))) { _layer = i; break; }
            if (_layer < 0) { _failed = true; return; }

            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            // This keeps the profile alive when unused assets are unloaded on a scene change.
            profile.hideFlags = HideFlags.DontUnloadUnusedAsset;
            var mixer = profile.Add<ChannelMixer>(true);
            // The green output uses luma-like weights of 30/59/11, and red and blue get about a
            // fifth of those (6/12/2), which gives a green monochrome picture.
            mixer.redOutRedIn.Override(6f); mixer.redOutGreenIn.Override(12f); mixer.redOutBlueIn.Override(2f);
            mixer.greenOutRedIn.Override(30f); mixer.greenOutGreenIn.Override(59f); mixer.greenOutBlueIn.Override(11f);
            mixer.blueOutRedIn.Override(6f); mixer.blueOutGreenIn.Override(12f); mixer.blueOutBlueIn.Override(2f);
            var cc = profile.Add<ColorAdjustments>(true);
            cc.postExposure.Override(2.4f);
            cc.contrast.Override(18f);
            var vig = profile.Add<Vignette>(true);
            vig.color.Override(Color.black); vig.intensity.Override(0.42f); vig.smoothness.Override(0.55f);
            // Film grain has its own try block, so if it can't be added the rest of the grade
            // still works.
            try { var grain = profile.Add<FilmGrain>(true); grain.type.Override(FilmGrainLookup.Medium3); grain.intensity.Override(0.55f); grain.response.Override(0.6f); } catch { }

            // Boost volume for the feeds themselves.
            try
            {
                var bp = ScriptableObject.CreateInstance<VolumeProfile>();
                bp.hideFlags = HideFlags.DontUnloadUnusedAsset;
                _lgg = bp.Add<UnityEngine.Rendering.Universal.LiftGammaGain>(true);
                _exp = bp.Add<ColorAdjustments>(true);
                SetBoost(false);
                // Because it sits on _layer, only cameras whose volume mask includes that bit pick
                // this volume up.
                var bgo = new GameObject("SC_FeedBoost") { layer = _layer };
                GameObject.DontDestroyOnLoad(bgo);
                _boost = bgo.AddComponent<Volume>();
                _boost.isGlobal = true;
                _boost.priority = 400f;
                _boost.weight = 1f;
                _boost.sharedProfile = bp;
                _boost.enabled = true;
            }
            catch { }

            var go = new GameObject("SC_NightVision") { layer = _layer };
            GameObject.DontDestroyOnLoad(go);
            _volume = go.AddComponent<Volume>();
            _volume.isGlobal = true;
            // Priority 500 is above the boost's 400, so the night vision ColorAdjustments
            // (postExposure 2.4) overrides the boost exposure whenever both are active.
            _volume.priority = 500f;
            _volume.weight = 1f;
            _volume.sharedProfile = profile;
            // The volume starts disabled, and only Sync turns it on.
            _volume.enabled = false;
            _ready = true;
        }
        catch (System.Exception ex)
        {
            _failed = true;
            ZenroLix.Core.Log.Warning("Night vision is not available: " + ex.Message);
        }
    }

    private static UniversalAdditionalCameraData Data(Camera cam)
    {
        var d = cam.GetComponent<UniversalAdditionalCameraData>();
        if (d == null) d = cam.gameObject.AddComponent<UniversalAdditionalCameraData>();
        return d;
    }

    public static void Prepare(Camera cam)
    {
        Ensure();
        if (!_ready || cam == null) return;
        try
        {
            var d = Data(cam);
            // Keep the feed camera looking like the player's own camera (same volume
            // layers), plus its own volume layer for the feed boost and night vision.
            int mask = 1;
            try
            {
                var pc = PlayerSingleton<PlayerCamera>.Instance != null ? PlayerSingleton<PlayerCamera>.Instance.Camera : Camera.main;
                if (pc != null) mask = Data(pc).volumeLayerMask.value;
            }
            catch { }
            d.volumeLayerMask = mask | (1 << _layer);
            // The post effects only apply on the shared texture (the viewer and the
            // wall screens) or while night vision is on.
            var shared = Cameras.ViewerTexture;
            d.renderPostProcessing = On || (shared != null && cam.targetTexture == shared);
            d.renderShadows = false;
            d.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
        }
        catch { }
    }

    /// <summary>
    /// Keeps the feed cameras set up wherever they are needed. Other mods may reset
    /// cameras when scenes change, which loses this, so this re-applies it once a
    /// second or whenever the number of feeds changes.
    /// </summary>
    public static void Sync(List<Feeds.Feed> feeds)
    {
        // The rest of this method runs at most once a second, unless the number of feeds has
        // changed.
        if (UnityEngine.Time.unscaledTime < _nextCheck && feeds.Count == _feedCount) return;
        _nextCheck = UnityEngine.Time.unscaledTime + 1f;
        _feedCount = feeds.Count;
        Ensure();
        if (!_ready) return;

        // The boost only lights the feeds at night; by day it stands aside.
        bool night = false;
        try { night = S1API.GameTime.TimeManager.IsNight; } catch { }
        SetBoost(night);

        // When the setting is off, the night boost still applies and only the green grade stays
        // disabled.
        bool want = SecurityCore.NightVision && night;
        On = want;
        try
        {
            if (_volume != null) _volume.enabled = want;

            // A camera that was once in a feed may still carry the night vision layer,
            // which would grade whichever picture it is next rendering.
            foreach (var cam in Camera.allCameras)
            {
                // Feed cameras are skipped because they keep the layer, and Prepare below sets it
                // on them again.
                if (cam == null || cam.name == "SC_FeedCam") continue;
                var d = cam.GetComponent<UniversalAdditionalCameraData>();
                if (d != null && (d.volumeLayerMask.value & (1 << _layer)) != 0)
                    d.volumeLayerMask = d.volumeLayerMask.value & ~(1 << _layer);
            }
            foreach (var f in feeds)
                if (f.Cam != null) Prepare(f.Cam);
        }
        catch { }
    }

    private static int _feedCount = -1;

    /// <summary>
    /// Clears the saved feed count and check time so the next Sync runs in full straight away,
    /// because -1 never equals a list count.
    /// </summary>
    public static void Reset() { _feedCount = -1; _nextCheck = 0; }
}
