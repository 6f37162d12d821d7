/*
 * End-to-end checks of the mod's player-facing jobs. Each test sends text commands to Run (load,
 * buy, equip, pos, look, key, click, hold, wait) and asserts on what comes back, on Gui's
 * on-screen text, on the preference and save files on disk, or on ZenroLix.Placement.All. Several
 * tests also set state directly between commands, such as Player.Local flags, MelonDebug.Enabled
 * or a preference, so that the next wait observes the change.
 */
using System.IO;
using System.Linq;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using Xunit;

namespace Tests;

// One test a job of the mod, through the typed commands.
public sealed class JobTests : GameTest
{
    /// <summary>
    /// Only StartOutput is read from the fixture, to find the message the mod logged when it
    /// started.
    /// </summary>
    private readonly GameFixture _game;
    public JobTests(GameFixture game) { _game = game; }

    [Fact]
    public void StartMakesPreferencesAndStocksBothShops()
    {
        Assert.Contains("[Security Cameras] Security Cameras loaded.", _game.StartOutput);
        // The preferences file is read only after quit. The three lines checked are the values the
        // start left there.
        Run("quit");
        var prefs = File.ReadAllText("UserData/MelonPreferences.cfg");
        Assert.Contains("NightVision = true", prefs);
        Assert.Contains("ViewerLayout = 1", prefs);
        Assert.Contains("PriceMultiplier = 0.5", prefs);
        Run("load");
        foreach (var shop in new[] { "Dan's Hardware", "Handy Hank's Hardware" })
        {
            var sells = Run("shop " + shop);
            // The trailing space after each price stops 75 from also matching a longer price such
            // as 750.
            Assert.Contains("Security Camera 75 ", sells);
            Assert.Contains("Security Monitor 100 ", sells);
            Assert.Contains("Big Security TV 300 ", sells);
        }
    }

    [Fact]
    public void BoughtItemsLandInTheInventory()
    {
        Run("load", "buy sc_camera 2", "buy sc_bigtv");
        var inv = Run("inv");
        Assert.Contains("sc_camera x2", inv);
        Assert.Contains("sc_bigtv x1", inv);
    }

    [Fact]
    public void ClickMountsOnTheWallWithTheFeedAtTheLens()
    {
        // Looking steeply down at 0 80 aims the first click at the floor. The count still being
        // two shows that this click placed nothing.
        Run("load", "buy sc_camera 2", "equip sc_camera", "pos 0 0 3", "look 0 80", "click");
        Assert.Contains("sc_camera x2", Run("inv"));
        // Facing the wall at 0 0, key R turns the camera before the click mounts it. The wait runs
        // frames before the count drops to one.
        Run("look 0 0", "key R", "click", "wait 0.1");
        Assert.Contains("sc_camera x1", Run("inv"));
        // Both Single calls also assert that exactly one placement exists and that it has exactly
        // one FeedPoint child. The true argument includes inactive children.
        var lens = ZenroLix.Placement.All.Single().Go.GetComponentsInChildren<UnityEngine.Transform>(true).Single(t => t.name == "FeedPoint");
        // Turned by 30 degrees the tilted head no longer points straight down the wall.
        Assert.NotEqual(0f, lens.position.x, 2);
        Run("key E");
        // The viewer text has to quote the lens position as Vector3 prints it, which ties the
        // feed's viewpoint to FeedPoint.
        Assert.Contains("view from " + lens.position, Gui());
    }

    [Fact]
    public void HoldingRightClickPicksUp()
    {
        Run("load");
        Mount("sc_camera", 0, 3, 0);
        // Mount gives the player no camera, so the x1 after the hold can only come from the
        // pickup.
        Assert.DoesNotContain("sc_camera", Run("inv"));
        Run("hold right 1");
        Assert.Contains("sc_camera x1", Run("inv"));
        Assert.Empty(ZenroLix.Placement.All);
        // Look now reports the bare North Wall, not the camera.
        Assert.Contains("looking at North Wall", Run("look 0 0"));
    }

    [Fact]
    public void SaveAndLoadBringBackPlacementsAndLocks()
    {
        Run("load");
        Room();
        // Key F locks the screen before saving. Menu then load restore from the file, and pos,
        // look and the wait bring the screen back into view so its hint is drawn.
        Run("key F", "save", "menu", "load", "pos 0 0 3", "look 0 0", "wait 0.1");
        Assert.Contains("[F] Screen: Locked on Motel Room (1)", Gui());
        // All three placements made by Room come back from the save.
        Assert.Equal(3, ZenroLix.Placement.All.Count);
        // The lock is saved as Channel 1, matching the screen locked on camera 1; Channel 0 is
        // cycling.
        Assert.Contains("\"Channel\":1", File.ReadAllText("Saves/PlacementSave/placed.json"));
    }

    [Fact]
    public void ScreensShowNoSignalThenCycleWhenSeen()
    {
        Run("load");
        Mount("sc_monitor", 0, 3, 0);
        // With no camera mounted, the monitor shows a fixed 64x36 still image instead of a feed.
        Assert.Contains("still image 64x36", Run("screens"));
        Mount("sc_camera", 0, -3, 180);
        Mount("sc_camera", 3, 0, 90);
        Run("pos 0 0 2", "look 0 0");
        // Thirteen samples one second apart. Screen keeps only the text between "view from " and
        // ", frame", so changing frame counts don't make the same source look different.
        var seen = Enumerable.Range(0, 13).Select(_ => Screen(Run("wait 1", "screens"))).ToList();
        // Only the two cameras ever appear, and the source changes one to three times across the
        // 12 seconds between the first and last sample.
        Assert.Equal(2, seen.Distinct().Count());
        Assert.InRange(seen.Zip(seen.Skip(1)).Count(p => p.First != p.Second), 1, 3);
        // Turned away, the screen keeps its last picture.
        Run("look 180 0", "wait 0.1");
        var before = Run("screens");
        Run("wait 1");
        // The screens text is identical one second later, frame count included.
        Assert.Equal(before, Run("screens"));
    }

    /// <summary>
    /// Split(...)[1] throws if "view from " is absent, so a screen with no live feed fails the test
    /// here.
    /// </summary>
    private static string Screen(string screens) => screens.Split("view from ")[1].Split(", frame")[0];

    [Fact]
    public void ScreenHintWatchesAndLocksThroughTheCameras()
    {
        Run("load");
        Room();
        // Facing a screen, the hint offers watching, locking and pickup, and a fresh screen reads
        // Cycling.
        Assert.Contains("[E] Watch cameras    [F] Screen: Cycling    [Hold Right Click] Pick up", Gui());
        // Each F steps the lock from Cycling to camera 1 to camera 2, so two presses land on Motel
        // Room (2).
        Run("key F", "key F", "wait 0.1");
        Assert.Contains("[F] Screen: Locked on Motel Room (2)", Gui());
        Run("key E");
        // Watching from a locked screen opens the viewer on the locked camera, 2 of 2.
        Assert.Contains("CAM 2 / 2   Motel Room (2)", Gui());
        // After Escape, a third F steps past the last camera and back to Cycling.
        Run("key Escape", "key F", "wait 0.1");
        Assert.Contains("[F] Screen: Cycling", Gui());
    }

    [Fact]
    public void CameraHintNamesItAndWatchesIt()
    {
        Run("load");
        Mount("sc_camera", 0, -3, 180);
        Mount("sc_camera", 0, 3, 0);
        // The hint names the camera in front, the second one mounted, by its numbered label.
        Assert.Contains("Motel Room (2)    [E] Watch    [Hold Right Click] Pick up", Gui());
        Run("key E");
        // E on a camera opens the viewer on that camera, not on the first one.
        Assert.Contains("CAM 2 / 2   Motel Room (2)", Gui());
    }

    [Fact]
    public void ViewerStepsChangesLayoutAndCloses()
    {
        Run("load");
        Mount("sc_camera", 0, -3, 180);
        Mount("sc_camera", 3, 0, 90);
        // E opens the viewer on CAM 1. Click steps forward to CAM 2, and click right then steps
        // back to CAM 1.
        Run("pos 0 0 -3", "look 180 0", "key E", "click");
        Assert.Contains("CAM 2 / 2", Gui());
        Run("click right");
        Assert.Contains("CAM 1 / 2", Gui());
        // Two L presses go from one screen through split to four screens, and the choice is stored
        // as ViewerLayout = 4.
        Run("key L", "key L");
        var four = Gui();
        Assert.Contains("CAM 1  Motel Room (1)", four);
        // Two cameras fill two of the four tiles, so exactly two tiles show NO SIGNAL.
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(four, "#FFFFFFFF bold: NO SIGNAL").Count);
        Assert.Contains("ViewerLayout = 4", File.ReadAllText("UserData/MelonPreferences.cfg"));
        // Twelve samples 0.1 s apart cover 1.2 s. REC has to be both shown and hidden among them,
        // so it blinks within that span.
        var rec = Enumerable.Range(0, 12).Select(_ => Run("wait 0.1", "gui").Contains(": REC")).ToList();
        Assert.Contains(true, rec);
        Assert.Contains(false, rec);
        Run("key Escape");
        // From here on, each case has to close the viewer: Escape, a second E, being arrested,
        // sleeping, and leaving through the menu.
        Assert.DoesNotContain("CAM", Run("wait 0.1", "gui"));
        Run("key E", "wait 0.1", "key E");
        Assert.DoesNotContain("CAM", Run("wait 0.1", "gui"));
        Run("key E");
        Player.Local.IsArrested = true;
        Assert.DoesNotContain("CAM", Run("wait 0.1", "gui"));
        Player.Local.IsArrested = false;
        Run("key E");
        Player.Local.IsSleeping = true;
        Assert.DoesNotContain("CAM", Run("wait 0.1", "gui"));
        Player.Local.IsSleeping = false;
        Run("key E", "menu", "load");
        Assert.DoesNotContain("CAM", Gui());
        // Pos and look still answer after the reload, so control came back to the player.
        Assert.Contains("feet at", Run("pos 0 0 1"));
        Assert.Contains("looking at", Run("look 0 0"));
    }

    [Fact]
    public void PhoneAppListsLiveCamerasAndOpensTheViewer()
    {
        Run("load");
        Mount("sc_camera", 0, 3, 0);
        var app = Run("phone Cameras", "wait 0.1", "app");
        Assert.Contains("button Tile0: CAM 1  Motel Room (1) | picture: view from", app);
        Assert.Contains("button Lay0: 1 Screen", app);
        Assert.Contains("button Lay1: Split", app);
        Assert.Contains("button Lay2: 4 Screens", app);
        Run("tap Tile0");
        // Tapping a tile closes the app at once. The viewer shows only after the half-second wait,
        // on the tapped camera.
        Assert.Contains("no app open", Run("app"));
        Run("wait 0.5");
        Assert.Contains("CAM 1 / 1   Motel Room (1)", Gui());
    }

    [Fact]
    public void NightGradesTheFeedsUnlessTurnedOff()
    {
        Run("load");
        Mount("sc_camera", 0, 3, 0);
        Run("key E", "wait 1.1");
        // By day the feed gets only the boost: its lift and its exposure.
        var day = Gui();
        // The trailing newline ends the list there, so no third effect follows ColorAdjustments.
        Assert.Contains("graded LiftGammaGain + ColorAdjustments\n", day);
        Assert.DoesNotContain("ChannelMixer", day);
        // At 19:00 night vision switches on: its label shows, ChannelMixer joins the grade, and
        // the viewer lamp lights the scene.
        Run("time 19:00", "wait 1.1");
        var night = Gui();
        Assert.Contains("NIGHT VISION", night);
        Assert.Contains("ChannelMixer", night);
        Assert.Contains("lit by SC_ViewerLamp", night);
        // Switching the preference off mid-session takes effect on the next refresh, with no
        // reload.
        Pref<bool>("NightVision").Value = false;
        Run("wait 1.1");
        var off = Gui();
        Assert.DoesNotContain("NIGHT VISION", off);
        Assert.DoesNotContain("ChannelMixer", off);
    }

    [Fact]
    public void DevKeyGivesOneOfEachOnlyInDebugMode()
    {
        // Without debug mode, key C gives nothing. Once MelonDebug.Enabled is set, the same key
        // adds one of each item.
        Run("load", "key C");
        Assert.Contains("empty", Run("inv"));
        MelonDebug.Enabled = true;
        Run("key C");
        var inv = Run("inv");
        Assert.Contains("sc_camera x1", inv);
        Assert.Contains("sc_monitor x1", inv);
        Assert.Contains("sc_bigtv x1", inv);
    }
}
