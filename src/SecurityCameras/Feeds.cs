using System;
using System.Collections.Generic;
using UnityEngine;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.UI;
using ZenroLix;
using static ZenroLix.Models;
using static ZenroLix.Placement;
using FortifyApi = FybCommon.FortifyApi;

namespace SecurityCameras
{
    /// <summary>
    /// Keeps track of the placed cameras and of the monitors and TVs that show them.
    /// </summary>
    internal static class Feeds
    {
        internal sealed class Feed { public Camera Cam; public string Label; }

        private static readonly List<Feed> List = new List<Feed>();

        /// <summary>Where the screens sit.</summary>
        private static readonly List<Vector3> Screens = new List<Vector3>();

        /// <summary>The monitors and TVs placed.</summary>
        private static readonly List<Placed> ScreenItems = new List<Placed>();
        /// <summary>
        /// Each read may clear and refill this same list, so hold it no longer than the current
        /// frame.
        /// </summary>
        public static IReadOnlyList<Feed> All { get { Refresh(); return List; } }
        private static int _version = -1;

        /// <summary>When the lists are rebuilt again even if nothing was placed or removed.</summary>
        private static float _nextRefresh;

        /// <summary>A render target for one camera's feed.</summary>
        public static RenderTexture FeedTexture(string name)
        {
            var rt = new RenderTexture(1280, 720, 24);
            rt.name = name;
            // Mipmapped, so a small thumbnail is smoothed down from the full picture.
            rt.useMipMap = true; rt.autoGenerateMips = true;
            rt.filterMode = FilterMode.Trilinear; rt.anisoLevel = 8; rt.hideFlags = HideFlags.DontUnloadUnusedAsset;
            rt.Create();
            return rt;
        }

        public static void OnCreated(Placed p)
        {
            if (p?.Spec?.Id != SecurityCore.CameraId || p.Go == null) return;
            // If attaching fails, the placement has no Feed and is never listed as a camera.
            try { p.Feed = Cameras.AttachFeed(p.Go); }
            catch (Exception e) { Kit.Log?.Warning("Camera feed: " + e.Message); }
        }

        /// <summary>
        /// Rebuilds the lists of cameras and screens when placements changed, and otherwise every
        /// half second.
        /// </summary>
        private static void Refresh()
        {
            // Rebuilds only if placements changed or the half second is up.
            if (_version == Placement.Version && Time.unscaledTime < _nextRefresh) return;
            _nextRefresh = Time.unscaledTime + 0.5f;
            _version = Placement.Version;

            List.Clear();
            Screens.Clear();
            ScreenItems.Clear();
            int n = 0;
            foreach (var p in Placement.All)
            {
                if (p.Go == null) continue;
                // Labels are set once and stored on the placement, so a camera keeps its number
                // even if earlier cameras are removed later. A feed's index is its order in
                // Placement.All.
                if (p.Feed != null) { n++; if (p.Label == null) p.Label = Name(p.Go.transform.position, n); List.Add(new Feed { Cam = p.Feed, Label = p.Label }); }
                else if (p.Spec.Id == SecurityCore.MonitorId || p.Spec.Id == SecurityCore.BigTvId)
                {
                    Screens.Add(p.Go.transform.position);
                    ScreenItems.Add(p);
                }
            }
        }

        private static string Name(Vector3 at, int n)
        {
            // Only a property within 60 units can give its name.
            string nearest = null; float best = 60f;
            try
            {
                var props = Property.OwnedProperties;
                for (int i = 0; props != null && i < props.Count; i++)
                {
                    var pr = props[i]; if (pr == null) continue;
                    float d = Vector3.Distance(pr.transform.position, at);
                    if (d < best) { best = d; nearest = pr.PropertyName; }
                }
            }
            catch { }
            // The number tells apart several cameras at the same property.
            return nearest == null ? $"Camera {n}" : $"{nearest} ({n})";
        }

        private static int IndexOf(Placed camera)
        {
            Refresh();
            for (int i = 0; i < List.Count; i++) if (List[i].Cam == camera.Feed) return i;
            // A camera not in the list falls back to the first feed.
            return 0;
        }

        /// <summary>
        /// 'Watch': puts this camera's feed up fullscreen. Holding right click picks it up, as for
        /// anything else placed with the kit.
        /// </summary>
        public static bool UseCamera(Placed p, RaycastHit hit, out string hint)
        {
            hint = $"{p.Label ?? "Security camera"}    [{Core.ViewKey}] Watch    [Hold Right Click] Pick up";
            if (FortifyApi.KeyDown(Core.ViewKey)) Cameras.OpenViewer(IndexOf(p), false);
            return true;
        }

        /// <summary>
        /// Watch: opens the feed this screen is showing. F: steps which camera it is locked on.
        /// Holding right click picks it up.
        /// </summary>
        public static bool UseScreen(Placed p, RaycastHit hit, out string hint)
        {
            Refresh();
            bool any = List.Count > 0;
            hint = (any ? $"[{Core.ViewKey}] Watch cameras    [F] Screen: {Monitors.Describe(p, List)}    " : "No cameras placed yet    ")
                   + "[Hold Right Click] Pick up";
            // FeedFor returns -1 when there are no feeds, so the index is raised to 0.
            if (any && FortifyApi.KeyDown(Core.ViewKey)) Cameras.OpenViewer(Mathf.Max(0, Monitors.FeedFor(p, List.Count)), false);
            else if (any && FortifyApi.KeyDown(KeyCode.F)) Monitors.Pick(p, List);

            return true;
        }

        /// <summary>
        /// A feed to open fullscreen from the phone app, held briefly so the phone can finish
        /// closing before the viewer opens.
        /// </summary>
        private static int _openAt = -1;
        private static float _openWhen;

        public static void WatchFromPhone(int index)
        {
            _openAt = index;
            _openWhen = Time.unscaledTime + 0.25f;
            // A failure to close is ignored, and the viewer still opens once the delay passes.
            try { Singleton<GameplayMenu>.Instance.Close(); } catch { }
        }

        public static void Update()
        {
            Refresh();
            var player = Player.Local;
            if (_openAt >= 0 && Time.unscaledTime >= _openWhen)
            {
                int at = _openAt; _openAt = -1;
                // The index is clamped because cameras may have been removed during the
                // quarter-second wait.
                if (List.Count > 0) Cameras.OpenViewer(Mathf.Clamp(at, 0, List.Count - 1), false);
            }

            Cameras.Update(List, Screens, ScreenItems, player != null ? player.transform.position : Vector3.zero);
            // Runs after Cameras.Update, so thumbnails are read after this frame's feeds update.
            CamerasApp.Tick();
        }

        /// <summary>The scene changed under us: everything here is a reference into the old one.</summary>
        public static void Reset()
        { try { Cameras.Reset(); } catch { } List.Clear(); Screens.Clear(); ScreenItems.Clear(); Monitors.Reset(); _version = -1; _openAt = -1; }
    }

    /// <summary>
    /// What a screen shows: one picture that moves from camera to camera, unless the screen is
    /// locked on one of them.
    /// </summary>
    internal static class Monitors
    {
        /// <summary>
        /// Showing stays -2 until the screen has been assigned a feed, and -1 means no signal.
        /// </summary>
        private sealed class Screen { public RenderTexture Rt; public Material Mat; public float Phase; public int Showing = -2; public int Rendered = -1; }
        private const float CycleSeconds = 6f;
        private static int _next, _phaseN, _frame;

        private static Screen Of(Placed p)
        {
            if (p.State is Screen s && s.Mat != null) return s;
            // Phase offsets each new screen by one more whole cycle, so neighbouring screens start
            // a camera apart. The offset wraps after 64 screens.
            s = new Screen { Phase = (_phaseN++ % 64) * CycleSeconds, Mat = new Material(ScreenMaterial) { name = "SC_screen_own" } };
            s.Mat.hideFlags = HideFlags.DontUnloadUnusedAsset;
            foreach (var r in p.Go.GetComponentsInChildren<Renderer>(true))
                if (r.gameObject.name == "Screen") r.sharedMaterial = s.Mat;
            Set(s.Mat, NoSignalTexture);
            p.State = s;
            return s;
        }

        private static void Set(Material m, Texture t)
        {
            if (m.mainTexture == t) return;
            m.mainTexture = t;
            // _BaseMap is set as well for shaders that read that property instead of the main
            // texture.
            if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", t);
        }

        /// <summary>Which feed a screen is showing. A locked channel wins; otherwise it follows the clock.</summary>
        public static int FeedFor(Placed p, int feedCount)
        {
            if (feedCount <= 0) return -1;
            // Channel is 1-based and 0 means cycling. A channel past the end clamps to the last
            // feed: channel 5 with 3 feeds shows index 2.
            if (p.Channel > 0) return Mathf.Min(p.Channel, feedCount) - 1;
            var s = Of(p);
            // Adding feedCount before the second modulo keeps the index non-negative. With 3
            // feeds, a clock of 20 s and a phase of 6 s: 26 / 6 floors to 4, and 4 % 3 gives feed
            // 1.
            return (Mathf.FloorToInt((Time.unscaledTime + s.Phase) / CycleSeconds) % feedCount + feedCount) % feedCount;
        }

        public static void Update(List<Feeds.Feed> feeds, List<Placed> screens)
        {
            _frame++;
            var player = Camera.main;
            var pos = player != null ? player.transform.position : Vector3.zero;
            var fwd = player != null ? player.transform.forward : Vector3.zero;

            // The screens worth rendering: within 35 m and not behind the viewer. One of them is
            // rendered every other frame, in turn.
            var near = new List<Placed>();
            foreach (var p in screens)
            {
                if (p?.Go == null) continue;
                var s = Of(p);
                // With no cameras, every screen shows no signal, however far away it is.
                if (feeds.Count == 0) { Set(s.Mat, NoSignalTexture); s.Showing = -1; continue; }
                var dv = p.Go.transform.position - pos;
                if (dv.sqrMagnitude > Cameras.MonitorWakeDistance * Cameras.MonitorWakeDistance) continue;
                // Within 2 m a screen always counts. Beyond that it is skipped when it lies more
                // than about 101 degrees off the view direction (dot below -0.2).
                if (dv.sqrMagnitude > 4f && Vector3.Dot(dv.normalized, fwd) < -0.2f) continue;
                near.Add(p);
            }

            // Only one screen renders, and only on even frames. With 5 near screens, each one
            // refreshes every 10 frames.
            if (near.Count == 0 || _frame % 2 != 0) return;
            var picked = near[_next++ % near.Count];
            var scr = Of(picked);
            int want = FeedFor(picked, feeds.Count);
            var cam = want >= 0 ? feeds[want].Cam : null;
            if (cam == null) { Set(scr.Mat, NoSignalTexture); return; }

            if (scr.Rt == null)
            {
                // Made the first time the screen renders, at a lower resolution than a camera's
                // feed.
                scr.Rt = new RenderTexture(854, 480, 24);
                scr.Rt.name = "SC_ScreenRT"; scr.Rt.filterMode = FilterMode.Bilinear;
                scr.Rt.hideFlags = HideFlags.DontUnloadUnusedAsset; scr.Rt.Create();
            }
            try
            {
                var orig = cam.targetTexture; bool was = cam.enabled;
                // Restores the camera's own target and enabled state, so its own feed texture
                // still gets its picture.
                cam.targetTexture = scr.Rt; NightVision.Prepare(cam); cam.Render(); cam.targetTexture = orig; cam.enabled = was;
            }
            catch { }
            scr.Showing = want;
            Set(scr.Mat, scr.Rt);
        }

        /// <summary>'F': lock a screen on its next camera; stepping past the last one goes back to cycling.</summary>
        public static string Pick(Placed p, IReadOnlyList<Feeds.Feed> feeds)
        {
            int n = feeds.Count;
            // Steps through 0..n, and 0 means cycling again. With 3 feeds it goes 0, 1, 2, 3, 0.
            p.Channel = n == 0 ? 0 : (p.Channel + 1) % (n + 1);
            try { Placement.UpdateRecord(p); } catch { }
            return Describe(p, feeds);
        }

        public static string Describe(Placed p, IReadOnlyList<Feeds.Feed> feeds)
            => p.Channel <= 0 || feeds.Count == 0 ? "Cycling"
               : "Locked on " + (feeds[Mathf.Min(p.Channel, feeds.Count) - 1].Label ?? "Camera " + Mathf.Min(p.Channel, feeds.Count));

        /// <summary>
        /// Screens made after a scene change start from phase 0 again.
        /// </summary>
        public static void Reset() { _next = 0; _phaseN = 0; }
    }
}
