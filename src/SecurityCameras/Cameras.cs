using System;
using System.Collections.Generic;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;
using ZenroLix;
using static ZenroLix.Placement;
using PlayerCamera = Il2CppScheduleOne.PlayerScripts.PlayerCamera;

namespace SecurityCameras
{
    // Watching cameras: the monitor's screens and the full-screen viewer.
    internal static class Cameras
    {
        private const string UiName = "SecurityCameras_Viewer";
        internal const float CycleSeconds = 6f, MonitorWakeDistance = 35f;

        private static RenderTexture _monitorRT;
        private static RenderTexture MonitorRT
        {
            get
            {
                if (_monitorRT == null) _monitorRT = Feeds.FeedTexture("SC_MonitorFeed");
                return _monitorRT;
            }
        }
        private static int _monitorIndex;
        private static float _nextCycle;
        private static int _frame;

        public static bool ViewerOpen { get; private set; }

        // ---------------------------------------------------------------------
        // Viewer

        private static RenderTexture _viewerRT;
        internal static RenderTexture ViewerTexture => _viewerRT;

        // Full-screen feed target, sized to the screen within 640x360..1920x1080.
        private static RenderTexture ViewerRT
        {
            get
            {
                // Example: a 2560x1440 screen gives a 1920x1080 target, and 800x300 gives 800x360.
                int w = Mathf.Clamp(Screen.width, 640, 1920), h = Mathf.Clamp(Screen.height, 360, 1080);
                if (_viewerRT == null || _viewerRT.width != w || _viewerRT.height != h)
                {
                    // The old target is released before it is replaced, so resizing the window
                    // does not leave the previous one allocated.
                    if (_viewerRT != null) _viewerRT.Release();
                    _viewerRT = new RenderTexture(w, h, 24) { name = "SC_ViewerFeed" };
                    // Keeps Unity's unused-asset cleanup from unloading a texture that only this
                    // code refers to.
                    _viewerRT.hideFlags = HideFlags.DontUnloadUnusedAsset;
                }
                return _viewerRT;
            }
        }
        private static int _viewerIndex;
        private static string _viewerLabel;
        private static int _viewerCount;
        private static bool _viewerTown;
        private static int _tileCount;
        // View layout: 1 = single screen (flick between), 2 = split screen, 4 = four screens.
        // Kept in SecurityCore's layout preference.
        internal static int Layout
        {
            get
            {
                int s = SecurityCore.LayoutPref;
                // Maps any stored value: 0 or below gives 1, 3 gives 2, 5 and above give 4.
                return s >= 4 ? 4 : s < 2 ? 1 : 2;      // always 1, 2 or 4 here
            }
            set => SecurityCore.LayoutPref = value;
        }
        private static readonly RenderTexture[] Tiles = new RenderTexture[4];
        private static readonly int[] TileCam = { -1, -1, -1, -1 };
        private static Camera _viewed;
        private static Light _lamp;            // the viewer's flashlight, driven by the night cycle
        private static int _openedFrame = -1;  // the frame the viewer opened, so the key that opened it does not also close it

        // The position of the camera the viewer is on right now, if any.
        internal static Vector3? ViewedPosition
            => ViewerOpen && _viewed != null ? _viewed.transform.position : null;

        // Render texture for one split-screen tile.
        private static RenderTexture TileRT(int k)
        {
            int w = 960, h = 540;
            if (Tiles[k] == null || Tiles[k].width != w)
            {
                if (Tiles[k] != null) Tiles[k].Release();
                Tiles[k] = new RenderTexture(w, h, 24) { name = "SC_Tile" + k };
                Tiles[k].hideFlags = HideFlags.DontUnloadUnusedAsset;
            }
            return Tiles[k];
        }

        // ---------------------------------------------------------------------
        // Cameras app thumbnails: one low-resolution render target per camera.

        private static readonly Dictionary<int, RenderTexture> Thumbs = new Dictionary<int, RenderTexture>();

        internal static RenderTexture Thumb(int i)
        {
            // The null test also catches a texture Unity has already destroyed, which then gets
            // remade for the same index.
            if (!Thumbs.TryGetValue(i, out var rt) || rt == null)
            {
                rt = new RenderTexture(384, 216, 16) { name = "SC_Thumb" + i };
                rt.hideFlags = HideFlags.DontUnloadUnusedAsset;
                Thumbs[i] = rt;
            }
            return rt;
        }

        // ---------------------------------------------------------------------
        // Feed cameras. Each placed camera gets a child camera at its lens.

        public static Camera AttachFeed(GameObject placedCamera)
        {
            // The lens sits at a child named "FeedPoint"; otherwise the camera object itself is used.
            Transform mount = null;
            foreach (var t in placedCamera.GetComponentsInChildren<Transform>(true))
                if (t.name == "FeedPoint") { mount = t; break; }
            if (mount == null) mount = placedCamera.transform;

            var go = new GameObject("SC_FeedCam");
            // Parenting without keeping world position puts the feed camera exactly at the mount,
            // so it moves and turns with the lens.
            go.transform.SetParent(mount, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;

            var cam = go.AddComponent<Camera>();
            cam.enabled = false;                      // rendered on demand
            cam.fieldOfView = 78f;
            cam.nearClipPlane = 0.05f;
            cam.farClipPlane = 160f;
            // A lower depth makes these cameras render before the player's camera when they are
            // enabled.
            cam.depth = -10f;

            // Copy the player camera's culling mask so the feed sees the same layers.
            try
            {
                // Falls back to Camera.main when the player camera is not there yet. Any failure
                // leaves Unity's default culling mask.
                var main = PlayerSingleton<PlayerCamera>.Instance != null
                    ? PlayerSingleton<PlayerCamera>.Instance.Camera
                    : Camera.main;
                if (main != null) cam.cullingMask = main.cullingMask;
            }
            catch { }

            NightVision.Prepare(cam);
            return cam;
        }

        // ---------------------------------------------------------------------

        public static void Update(List<Feeds.Feed> feeds, List<Vector3> monitors, List<Placed> screens, Vector3 playerPos)
        {
            _frame++;
            NightVision.Sync(feeds);

            if (ViewerOpen)
            {
                UpdateViewer(feeds);
                // While the viewer is open, monitors and app thumbnails get no updates at all.
                return;                 // nothing else runs while the viewer is open
            }

            if (feeds.Count == 0)
            {
                Models.SetScreenTexture(Models.NoSignalTexture);
                Monitors.Update(feeds, screens);
                return;
            }

            // ---- The Cameras app, if that is what is open.
            if (CamerasApp.Showing)
            {
                // Render one feed per frame, rotating through the rows shown, rather than
                // every camera at once.
                int first = CamerasApp.FirstShown, show = CamerasApp.ShownCount;
                if (show <= 0) return;
                // Refreshes one shown row per frame. Example: first 2, show 3 gives rows 2, 3, 4,
                // 2, ..., so each thumbnail renders every third frame. Mod keeps the row in range
                // even if the counter goes negative.
                int live = first + Mod(_thumbNext++, show);
                for (int i = 0; i < feeds.Count; i++)
                {
                    var cam = feeds[i].Cam;
                    if (cam == null) continue;
                    if (i == live)
                    {
                        var want = Thumb(i);
                        if (cam.targetTexture != want) { cam.targetTexture = want; NightVision.Prepare(cam); }
                        cam.enabled = true;
                    }
                    else if (cam.enabled) cam.enabled = false;
                }
                return;
            }

            // ---- Monitors in the map.
            SetActive(feeds, -1, null, false);
            Monitors.Update(feeds, screens);
        }
        private static int _thumbNext;

        // Activate only the camera routed to 'index' (targeting 'target') and turn every other
        // feed off, so no texture is rendered while you cannot see it.
        private static void SetActive(List<Feeds.Feed> feeds, int index, RenderTexture target, bool render)
        {
            for (int i = 0; i < feeds.Count; i++)
            {
                var cam = feeds[i].Cam;
                if (cam == null) continue;
                if (i == index)
                {
                    if (cam.targetTexture != target) { cam.targetTexture = target; NightVision.Prepare(cam); }
                    // Enabling/disabling a camera is what stops it rendering.
                    cam.enabled = render;
                }
                else if (cam.enabled) cam.enabled = false;
            }
        }

        public static void OpenViewer(int startIndex, bool town = false)
        {
            if (ViewerOpen) return;
            ViewerOpen = true;
            _openedFrame = Time.frameCount;
            _viewerTown = town;
            _viewerIndex = startIndex;
            try
            {
                var pc = PlayerSingleton<PlayerCamera>.Instance;
                if (pc != null)
                {
                    pc.AddActiveUIElement(UiName);
                    pc.SetCanLook(false);
                }
                var pm = PlayerSingleton<PlayerMovement>.Instance;
                // CloseViewer undoes the UI element, look lock and movement lock set here.
                if (pm != null) pm.CanMove = false;
            }
            catch { }
        }

        public static void CloseViewer(List<Feeds.Feed> feeds)
        {
            if (!ViewerOpen) return;
            // Cleared before UpdateViewerLamp, so the lamp sees the viewer as closed and switches
            // off.
            ViewerOpen = false;
            _viewed = null;
            UpdateViewerLamp();
            // Reset passes null, so feed cameras are left as they are in that case.
            if (feeds != null) SetActive(feeds, -1, null, false);
            try
            {
                var pc = PlayerSingleton<PlayerCamera>.Instance;
                if (pc != null)
                {
                    pc.RemoveActiveUIElement(UiName);
                    pc.SetCanLook(true);
                }
                var pm = PlayerSingleton<PlayerMovement>.Instance;
                if (pm != null) pm.CanMove = true;
            }
            catch { }
        }

        public static void Reset()
        {
            // A save that closes while the viewer is up would otherwise keep the player stuck in it.
            if (ViewerOpen) CloseViewer(null);
            ViewerOpen = false;
            _monitorIndex = 0;
            NightVision.Reset();
        }
        private static void UpdateViewer(List<Feeds.Feed> securityFeeds)
        {
            _viewerCount = securityFeeds.Count;

            // Skips the frame the viewer opened, so the key press that opened it cannot close it
            // at once.
            bool close = Time.frameCount != _openedFrame && (InputUtil.Down(ZenroLix.Core.ViewKey) || InputUtil.Down(KeyCode.Escape));
            var player = Player.Local;
            // Being arrested, asleep or without a local player always closes the viewer.
            if (player == null || player.IsArrested || player.IsSleeping) close = true;
            // Closing on an empty list also keeps the indexing below off an empty feeds list.
            if (close || securityFeeds.Count == 0)
            {
                CloseViewer(securityFeeds);
                return;
            }

            bool next = false, prev = false;
            try
            {
                next = GameInput.GetButtonDown(GameInput.ButtonCode.PrimaryClick);
                prev = GameInput.GetButtonDown(GameInput.ButtonCode.SecondaryClick);
            }
            catch { }

            int n = securityFeeds.Count;
            int layout = Layout;
            if (InputUtil.Down(KeyCode.L)) // cycle single -> split -> four
            {
                Layout = layout == 1 ? 2 : layout == 2 ? 4 : 1;
                layout = Layout;
            }

            // Clicking steps by a whole page of screens.
            int step = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.Min(layout, n));
            if (next || InputUtil.MouseDown(0)) _viewerIndex += step;
            else if (prev || InputUtil.MouseDown(1)) _viewerIndex -= step;

            int idx = Mod(_viewerIndex, n);
            _tileCount = layout == 4 ? 4 : layout == 2 ? 2 : 1;

            // Which cameras feed which screen. Tiles beyond the camera count show NO SIGNAL.
            for (int i = 0; i < 4; i++)
                TileCam[i] = i < _tileCount && i < n ? Mod(idx + i, n) : -1;

            // Route each feed to its tile every frame; with four tiles they take turns by frame.
            for (int i = 0; i < n; i++)
            {
                var cam = securityFeeds[i].Cam;
                if (cam == null) continue;
                int tile = -1;
                // TileCam entries are distinct, so each feed lands in at most one tile.
                for (int t = 0; t < _tileCount; t++) if (TileCam[t] == i) { tile = t; break; }
                if (tile < 0) { if (cam.enabled) cam.enabled = false; continue; }

                // A single screen uses the screen-sized target. Split tiles always use fixed
                // 960x540 targets.
                var rt = _tileCount == 1 ? ViewerRT : TileRT(tile);
                if (cam.targetTexture != rt) { cam.targetTexture = rt; NightVision.Prepare(cam); }
                // With four tiles only half the feeds render each frame: tiles 0 and 2 on even
                // frames, 1 and 3 on odd ones. Each quarter picture therefore refreshes every
                // other frame. One or two tiles render every frame.
                cam.enabled = _tileCount <= 2 || _frame % 2 == tile % 2;
            }

            _viewerLabel = _tileCount == 1
                ? $"CAM {idx + 1} / {n}   {securityFeeds[idx].Label}"
                : $"CAMS {idx + 1}-{Mathf.Min(n, idx + _tileCount)} / {n}";
            _labels.Clear();
            for (int t = 0; t < _tileCount; t++)
                _labels.Add(TileCam[t] >= 0 ? $"CAM {TileCam[t] + 1}  {securityFeeds[TileCam[t]].Label}" : "NO SIGNAL");
            // The first screen's camera is the one the lamp follows and ViewedPosition reports.
            _viewed = securityFeeds[idx].Cam;
            UpdateViewerLamp();
        }
        private static readonly List<string> _labels = new List<string>();
        private static void UpdateViewerLamp()
        {
            bool night = false;
            // The night cycle is exposed by S1API, not the game's own type namespace.
            try { night = S1API.GameTime.TimeManager.IsNight; } catch { }
            // The lamp is only wanted at night, with the viewer open on a camera. If the night
            // flag cannot be read, it counts as day.
            bool wantLamp = ViewerOpen && _viewed != null && night;
            try
            {
                if (wantLamp && _lamp == null)
                {
                    var go = new GameObject("SC_ViewerLamp");
                    // The lamp is made once, survives scene loads, and is only switched on and off
                    // after that.
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _lamp = go.AddComponent<Light>();
                    _lamp.type = LightType.Spot;
                    _lamp.range = 45f;
                    _lamp.intensity = 28f;
                    _lamp.color = new Color(0.95f, 0.97f, 1f);
                    _lamp.shadows = LightShadows.None;
                    try { _lamp.innerSpotAngle = 40f; } catch { }
                }
                if (_lamp == null) return;

                if (wantLamp)
                {
                    // Sit a little in front of the viewed camera and point exactly
                    // where it points, so it lights where the operator is looking.
                    var t = _viewed.transform;
                    _lamp.transform.SetPositionAndRotation(t.position + t.forward * 0.3f, t.rotation);
                    // The cone follows the camera's field of view.
                    _lamp.spotAngle = Mathf.Clamp(_viewed.fieldOfView * 1.6f, 70f, 130f);
                }
                // Written only on change, to avoid setting the same value every frame.
                if (_lamp.enabled != wantLamp) _lamp.enabled = wantLamp;
            }
            catch { }
        }

        // ---------------------------------------------------------------------

        // Fullscreen, drawn on top of the whole game.
        public static void DrawViewer()
        {
            if (!ViewerOpen) return;

            float w = Screen.width, h = Screen.height;
            Ui.Fill(new Rect(0, 0, w, h), Color.black);

            if (_tileCount <= 1)
            {
                if (_viewerRT == null) return;
                // Keep the feed's own aspect ratio while filling the screen.
                float ar = _viewerRT.width / (float)Mathf.Max(1, _viewerRT.height);
                // Scales to fill the whole screen and crops what overflows. Example: a 3440x1440
                // screen with a 1920x1080 feed draws it 3440x1935, centred.
                float vw = w, vh = w / ar;
                if (vh < h) { vh = h; vw = h * ar; }
                Ui.Picture(new Rect((w - vw) * 0.5f, (h - vh) * 0.5f, vw, vh), _viewerRT);
            }
            else
            {
                float gap = 4f;
                Rect[] cells;
                if (_tileCount == 2)
                {
                    // Each feed at 16:9, so neither is stretched.
                    float cw = (w - gap) / 2f, ch = cw * 9f / 16f;
                    float y = (h - ch) / 2f;
                    cells = new[] { new Rect(0, y, cw, ch), new Rect(cw + gap, y, cw, ch) };
                }
                else
                {
                    // Four quarters of the screen, stretched to its aspect rather than kept at
                    // 16:9.
                    float cw = (w - gap) / 2f, ch = (h - gap) / 2f;
                    cells = new[]
                    {
                        new Rect(0, 0, cw, ch), new Rect(cw + gap, 0, cw, ch),
                        new Rect(0, ch + gap, cw, ch), new Rect(cw + gap, ch + gap, cw, ch),
                    };
                }
                for (int i = 0; i < cells.Length; i++)
                {
                    var r = cells[i];
                    if (TileCam[i] >= 0 && Tiles[i] != null) Ui.Picture(r, Tiles[i]);
                    else
                    {
                        Ui.Fill(r, new Color(0.08f, 0.08f, 0.09f));
                        Ui.Text(r, "NO SIGNAL", 22, new Color(0.6f, 0.6f, 0.62f), TextAnchor.MiddleCenter, true, true);
                    }
                    var lab = new Rect(r.x + 10, r.y + 8, r.width - 20, 30);
                    Ui.Fill(new Rect(r.x, r.y, r.width, 40), new Color(0, 0, 0, 0.45f));
                    Ui.Text(lab, i < _labels.Count ? _labels[i] : "", 18, Color.white, TextAnchor.MiddleLeft, true, false);
                }
            }

            string layoutName = _tileCount == 1 ? "1 screen" : _tileCount == 2 ? "split screen" : "4 screens";
            string hint = _viewerCount > 1
                ? $"[Click] Next    [Right-click] Previous    [L] Layout: {layoutName}    [{ZenroLix.Core.ViewKey}] Exit"
                : $"[L] Layout: {layoutName}    [{ZenroLix.Core.ViewKey}] Exit";

            // In split view each picture carries its own label, so the shared title bar would
            // only sit on top of one of them.
            if (_tileCount == 1)
                Ui.Text(new Rect(30, 24, w - 60, 40), _viewerLabel ?? "", 26, Color.white, TextAnchor.MiddleLeft, true, false);
            // Blinks, shown for 0.7 s out of every 1.2 s.
            if (Time.unscaledTime % 1.2f < 0.7f)
                Ui.Text(new Rect(w - 120, _tileCount == 1 ? 24 : h * 0.5f - 20, 100, 40), "REC", 26, new Color(1, 0.25f, 0.25f), TextAnchor.MiddleLeft, true, false);
            if (NightVision.On)
                Ui.Text(new Rect(w - 220, _tileCount == 1 ? 60 : h * 0.5f + 16, 200, 32),
                    "NIGHT VISION", 20, new Color(0.45f, 1f, 0.45f), TextAnchor.MiddleLeft, true, false);

            float bw = Mathf.Min(900, w - 40);
            var bar = new Rect((w - bw) * 0.5f, h - 80, bw, 40);
            Ui.Fill(bar, new Color(0, 0, 0, 0.6f));
            Ui.Text(bar, hint, 18, Color.white, TextAnchor.MiddleCenter, false, false);
        }

        /// <summary>
        /// Wraps any index into 0..n-1, negatives included: Mod(-1, 4) is 3 and Mod(9, 4) is 1.
        /// With n of 0 or less it returns 0, so callers must still handle an empty list themselves.
        /// </summary>
        private static int Mod(int a, int n) => n <= 0 ? 0 : ((a % n) + n) % n;
    }
}
