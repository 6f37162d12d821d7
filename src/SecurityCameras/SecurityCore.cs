/*
 * Entry point of the mod. On start it registers the host, creates the preferences, adds the
 * camera, monitor and big TV to the shop catalog and routes their placement and use to Feeds and
 * Cameras. Each frame, Feeds.Update runs only after Host.Update allows it, and each GUI pass draws
 * either the full-screen viewer or the host's hint. Host.Ok is set only after every registration
 * step succeeds, and OnGUI draws nothing until it is.
 */
using System;
using MelonLoader;
using UnityEngine;
using ZenroLix;

[assembly: MelonInfo(typeof(SecurityCameras.SecurityCore), "Security Cameras", "1.0.0", null)]
[assembly: MelonGame("TVGS", "Schedule I")]

namespace SecurityCameras;

/// <summary>
/// CCTV for Schedule I. A wall camera, a monitor screen and a big TV. Put the
/// camera up, aim it, then watch it from the monitor, the TV or the Cameras app on
/// your phone. The cameras are sold at Dan's Hardware and Handy Hank's Hardware.
/// </summary>
public sealed class SecurityCore : MelonMod
{
    // Save ids.
    internal const string CameraId = "sc_camera";
    internal const string MonitorId = "sc_monitor";
    internal const string BigTvId = "sc_bigtv";

    private static MelonPreferences_Entry<bool> _night;
    private static MelonPreferences_Entry<float> _price;
    private static MelonPreferences_Entry<int> _layout;

    /// <summary>
    /// Defaults to on until the preference exists; NightVision.Sync turns the grade on only when
    /// this is true and the game time is night.
    /// </summary>
    internal static bool NightVision => _night?.Value ?? true;
    /// <summary>
    /// The setter writes and saves only when the entry exists and the value changed, so setting the
    /// same layout twice saves once.
    /// </summary>
    internal static int LayoutPref { get => _layout?.Value ?? 1; set { if (_layout != null && _layout.Value != value) { _layout.Value = value; MelonPreferences.Save(); } } }

    public override void OnInitializeMelon()
    {
        try
        {
            Host.Init(this, "SecurityCameras", "Security Cameras", "sc_", "Fortify Your Base is installed and sells its own security cameras, so Security Cameras doesn't add a second set to the shops. Cameras and screens you placed with Security Cameras still work.",
                null, () =>
                {
                    Feeds.Reset();
                });

            var cat = MelonPreferences.GetCategory("SecurityCameras");
            _night = cat.CreateEntry("NightVision", true, "Night vision", "Camera pictures turn green night vision after dark.");
            _layout = cat.CreateEntry("ViewerLayout", 1, "Viewer layout",
                "How many cameras the full-screen viewer shows at once: 1, 2 (split screen) or 4. Press L in the viewer or pick it in the Cameras app to change it.");
            _price = cat.CreateEntry("PriceMultiplier", 1.0f, "Price multiplier", "Multiplies the shop prices (1 = normal, 0 = free). Applies after a game restart.");
            // Given as a delegate, so the multiplier is read each time a price is asked for rather
            // than copied here.
            Kit.PriceMultiplier = () => _price?.Value ?? 1f;

            FybCommon.FortifyApi.SetNotifyIcon("cctvcamera");

            Catalog.Add(new ItemSpec
            {
                Id = CameraId,
                Name = "Security Camera",
                Kind = PlaceKind.Wall,
                Price = 150f,
                RotateStep = 30f,
                IconColor = new Color(0.85f, 0.85f, 0.83f),
                BuildModel = Models.SecurityCamera,
                Description = "A wall-mounted security camera. Mount it on any wall, inside or out, then watch it on a monitor, the big TV or the Cameras app on your phone. R tilts it.",
            });
            Catalog.Add(new ItemSpec
            {
                Id = MonitorId,
                Name = "Security Monitor",
                Kind = PlaceKind.Wall,
                Price = 200f,
                RotateStep = 0f,
                IconColor = new Color(0.1f, 0.12f, 0.16f),
                BuildModel = Models.Monitor,
                Description = "A wall-mounted screen that cycles through your security cameras. Look at it and press E to watch full screen.",
            });
            Catalog.Add(new ItemSpec
            {
                Id = BigTvId,
                Name = "Big Security TV",
                Kind = PlaceKind.Wall,
                Price = 600f,
                RotateStep = 0f,
                IconColor = new Color(0.08f, 0.08f, 0.1f),
                BuildModel = Models.BigTV,
                Description = "A big wall-mounted TV that cycles through your security cameras. Look at it and press E to watch full screen.",
            });

            Kit.Created += Feeds.OnCreated;
            // Monitor and big TV share one handler, so both screens behave alike when used.
            Kit.Use[CameraId] = Feeds.UseCamera;
            Kit.Use[MonitorId] = Feeds.UseScreen;
            Kit.Use[BigTvId] = Feeds.UseScreen;
            // Lets the kit see when the full-screen viewer is open.
            Kit.Busy = () => Cameras.ViewerOpen;
            Kit.DevGiveKey = KeyCode.C;

            // Reached only if nothing above threw; on failure the catch below logs the error and
            // Host.Ok is not set here.
            Host.Ok = true;
            LoggerInstance.Msg("Security Cameras loaded. Cameras, monitors and the big TV are at Dan's Hardware and Handy Hank's Hardware.");
        }
        catch (Exception ex) { LoggerInstance.Error("Security Cameras couldn't start: " + ex.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
    }

    public override void OnUpdate()
    {
        if (!Host.Update()) return;
        // Errors are logged only on frames whose count is a multiple of 600, such as once every
        // ten seconds at 60 fps, and are dropped on all other frames.
        try { Feeds.Update(); }
        catch (Exception ex) { if (Time.frameCount % 600 == 0) LoggerInstance.Warning("Cameras: " + ex.Message); }
    }

    public override void OnGUI()
    {
        if (!Host.Ok || !FybCommon.FortifyApi.InGame) return;
        // Capture runs on every GUI pass before any drawing.
        try { Ui.Capture(); } catch { }
        // The viewer and the hint never draw in the same pass.
        if (Cameras.ViewerOpen)
            try { Cameras.DrawViewer(); } catch { }
        else
            Host.DrawHint();
    }
}
