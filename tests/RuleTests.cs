/*
 * Checks the rules beneath the jobs. Some tests use Run commands, and others call the mod's static
 * helpers directly: Cameras.Layout, Monitors.FeedFor, Pick and Describe, CamerasApp's paging
 * state, and PickupHold. Several tests change shared state, such as MelonBase.Registered, the
 * Input button arrays, Property.OwnedProperties or the equipped item. The registry and button
 * changes are undone in finally blocks so that later tests start clean.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Hosts;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using SecurityCameras;
using UnityEngine;
using Xunit;
using ZenroLix;
using Property = Il2CppScheduleOne.Property.Property;

namespace Tests;

// The rules that the jobs rest on.
public sealed class RuleTests : GameTest
{
    /// <summary>
    /// An empty mod type, used only so a MelonInfo with the conflicting mod's name can be
    /// registered.
    /// </summary>
    private sealed class OtherMod : MelonMod { }

    [Fact]
    public void ConflictingModKeepsItemsOutOfShopsButPlacementsWork()
    {
        Run("load");
        Mount("sc_camera", 0, 3, 0);
        Run("save", "menu");
        // Registering a mod with this name before load makes the mod log and notify, keep its
        // items out of both shops, and still load and run the camera saved earlier.
        var fortify = new OtherMod { Info = new MelonInfoAttribute(typeof(OtherMod), "Fortify Your Base", "1.0", null) };
        MelonBase.Registered.Add(fortify);
        try
        {
            var loaded = Run("load");
            Assert.Contains("[Security Cameras] Fortify Your Base is installed", loaded);
            Assert.Contains("[notification] Security Cameras: Fortify Your Base is installed", loaded);
            Assert.Contains("(icon cctvcamera)", loaded);
            Assert.Contains("sells nothing", Run("shop Dan's Hardware"));
            Assert.Contains("sells nothing", Run("shop Handy Hank's Hardware"));
            Run("pos 0 0 3", "look 0 0", "wait 0.1");
            Assert.Contains("Motel Room (1)    [E] Watch", Gui());
        }
        finally { MelonBase.Registered.Remove(fortify); }
    }

    [Fact]
    public void LayoutMapsStoredValuesAndTheViewerWrapsAndStepsByPage()
    {
        // Stored layout values map to shown screens: 0 gives 1, 3 gives 2, and 7 gives 4.
        foreach (var (stored, shown) in new[] { (0, 1), (3, 2), (7, 4) })
        {
            Pref<int>("ViewerLayout").Value = stored;
            Assert.Equal(shown, Cameras.Layout);
        }
        Pref<int>("ViewerLayout").Value = 1;
        Run("load");
        Mount("sc_camera", 0, -3, 180);
        Mount("sc_camera", 3, 0, 90);
        Mount("sc_camera", -3, 0, 270);
        // Click right on CAM 1 wraps backward to the last camera, 3 / 3.
        Run("pos 0 0 -3", "look 180 0", "key E", "click right");
        Assert.Contains("CAM 3 / 3", Gui());
        // Split view starts at the current camera and wraps, showing CAM 3 and CAM 1.
        Run("key L");
        var split = Gui();
        Assert.Contains("CAM 3  Motel Room (3)", split);
        Assert.Contains("CAM 1  Motel Room (1)", split);
        // Click moves by a whole page of two. Starting from 3, the next page starts at 3 + 2 = 5,
        // which wraps to 2 and shows CAM 2 and CAM 3, so CAM 1 drops out.
        Run("click");
        var next = Gui();
        Assert.Contains("CAM 2  Motel Room (2)", next);
        Assert.Contains("CAM 3  Motel Room (3)", next);
        Assert.DoesNotContain("CAM 1 ", next);
    }

    [Fact]
    public void MonitorsLockClampCycleAndStepBackToCycling()
    {
        var p = new Placement.Placed { Go = new GameObject("screen"), Channel = 2 };
        // FeedFor gives -1 with no feeds. Channel is one-based: Channel 2 with 3 feeds picks index
        // 1, and Channel 5 clamps to the last index, 2.
        Assert.Equal(-1, Monitors.FeedFor(p, 0));
        Assert.Equal(1, Monitors.FeedFor(p, 3));
        p.Channel = 5;
        Assert.Equal(2, Monitors.FeedFor(p, 3));
        p.Channel = 0;
        // Away from a cycle's edge, 6 s later the screen is on the next camera.
        Run(Time.frameCount % 360 < 2 ? "wait 0.1" : "wait 0");
        var now = Monitors.FeedFor(p, 3);
        Run("wait 6");
        // For example, now = 2 with 3 feeds expects (2 + 1) % 3 = 0, back to the first feed.
        Assert.Equal((now + 1) % 3, Monitors.FeedFor(p, 3));

        // Each Pick call advances the lock by one and returns the new description. A null Label
        // falls back to Camera plus its one-based number.
        var feeds = new List<Feeds.Feed> { new() { Label = "Front" }, new() { Label = null }, new() { Label = "Back" } };
        Assert.Equal("Locked on Front", Monitors.Pick(p, feeds));
        Assert.Equal("Locked on Camera 2", Monitors.Pick(p, feeds));
        Assert.Equal("Locked on Back", Monitors.Pick(p, feeds));
        // Past the last feed, Pick returns to Cycling and resets Channel to 0.
        Assert.Equal("Cycling", Monitors.Pick(p, feeds));
        Assert.Equal(0, p.Channel);
        p.Channel = 5;
        // Describe clamps an out-of-range lock to the last feed, in the same way as FeedFor.
        Assert.Equal("Locked on Back", Monitors.Describe(p, feeds));
        // With no feeds, Pick can only give Cycling.
        Assert.Equal("Cycling", Monitors.Pick(p, new List<Feeds.Feed>()));
    }

    [Fact]
    public void AppPagesSixAtATimeAndClampsWhenCamerasGo()
    {
        Run("load");
        // Seven cameras, at x = -3 to 3, make two pages of six: page 1 holds CAM 1 to 6, and page
        // 2 holds CAM 7 alone.
        for (int x = -3; x <= 3; x++) Mount("sc_camera", x, 3, 0);
        var first = Run("phone Cameras", "wait 0.6", "app");
        Assert.Contains("button Tile5: CAM 6", first);
        Assert.Contains("text: Page 1 / 2", first);
        Assert.Contains("button Next", first);
        Assert.DoesNotContain("button Prev", first);
        var second = Run("tap Next", "app");
        Assert.Contains("button Tile0: CAM 7", second);
        Assert.DoesNotContain("Tile1", second);
        Assert.Contains("button Prev", second);
        Assert.Equal((6, 1), (CamerasApp.FirstShown, CamerasApp.ShownCount));
        // Picking up one camera leaves six, which fit on one page. The app then drops its paging
        // and clamps back to the first tile, showing six.
        Run("phone close", "pos 3 0 3", "look 0 0", "hold right 1");
        var clamped = Run("phone Cameras", "wait 0.6", "app");
        Assert.Contains("button Tile5: CAM 6", clamped);
        Assert.DoesNotContain("Page", clamped);
        Assert.DoesNotContain("button Next", clamped);
        Assert.Equal((0, 6), (CamerasApp.FirstShown, CamerasApp.ShownCount));
    }

    [Fact]
    public void LabelsKeepTheirNumberAndNeedANearbyProperty()
    {
        Run("load");
        Mount("sc_camera", 0, -3, 180);
        Mount("sc_camera", 0, 3, 0);
        // The first camera is picked up, yet the remaining one keeps its label, Motel Room (2),
        // instead of being renumbered.
        Run("pos 0 0 -3", "look 180 0", "hold right 1", "pos 0 0 3", "look 0 0", "wait 0.1");
        Assert.Contains("Motel Room (2)    [E] Watch", Gui());
        // With no owned property nearby, a new camera gets the plain Camera label with its number,
        // 2, as the second camera now placed.
        Property.OwnedProperties.Clear();
        Mount("sc_camera", 3, 0, 90);
        Assert.Contains("Camera 2    [E] Watch", Gui());
    }

    [Fact]
    public void PickupNeedsAFreshFullHoldWithoutAWeapon()
    {
        var target = new GameObject("target");
        // Button 1, the right button, is held from the first frame, with no press event.
        Input.ButtonsHeld[1] = true;
        try
        {
            // Held before the target was: no press, no pickup.
            for (int i = 0; i < 60; i++) { World.Frame(); Assert.False(PickupHold.Held(target)); }
            // ButtonsDown marks a fresh press. The call on that frame only starts the hold and
            // returns false.
            Input.ButtonsDown[1] = true;
            Assert.False(PickupHold.Held(target));
            // Eighteen frames of calls bring Progress to about half, so a full hold takes about 36
            // frames.
            for (int i = 0; i < 18; i++) { World.Frame(); PickupHold.Held(target); }
            Assert.InRange(PickupHold.Progress, 0.45f, 0.55f);
            Assert.True(PickupHold.Showing);
            // A gap in the calls drops the hold.
            for (int i = 0; i < 30; i++) World.Frame();
            Assert.False(PickupHold.Held(target));
            Assert.Equal(0f, PickupHold.Progress);
        }
        finally { Input.ButtonsHeld[1] = false; }

        Run("load");
        Mount("sc_camera", 0, 3, 0);
        // A hold of 0.3 s is too short, so the camera stays.
        Run("hold right 0.3");
        Assert.Single(Placement.All);
        // With a melee weapon equipped, even a full hold leaves the camera in place.
        PlayerSingleton<PlayerInventory>.Instance.Equippable = Player.Local.gameObject.AddComponent<Equippable_MeleeWeapon>();
        Run("hold right 1");
        Assert.Single(Placement.All);
        PlayerSingleton<PlayerInventory>.Instance.Equippable = null;
        Run("hold right 1");
        Assert.Empty(Placement.All);
    }

    [Fact]
    public void WallItemsStayOffFloorsAndScreensDontTurn()
    {
        Run("load", "buy sc_monitor", "equip sc_monitor", "pos 0 0 3", "look 0 80");
        Assert.Contains("Security Monitor only goes on a wall", Gui());
        // The floor click is refused. On the wall, key R is pressed, yet the screen stays upright
        // (up.y = 1) and faces -z.
        Run("click", "look 0 0", "key R", "click");
        var screen = Placement.All.Single().Go.transform;
        Assert.Equal(1f, (screen.rotation * Vector3.up).y, 3);
        Assert.Equal(-1f, screen.forward.z, 3);
    }

    [Fact]
    public void PickedUpItemsLeaveTheSave()
    {
        Run("load");
        Mount("sc_camera", 0, -3, 180);
        Mount("sc_monitor", 0, 3, 0);
        Run("pos 0 0 -3", "look 180 0", "hold right 1", "save");
        var saved = File.ReadAllText("Saves/PlacementSave/placed.json");
        // Only the monitor is saved, with its id and its position, 1.6 up at z = 5.
        Assert.Contains("\"Id\":\"sc_monitor\",\"Pos\":[0,1.6,5]", saved);
        Assert.DoesNotContain("sc_camera", saved);
        Run("menu", "load");
        // After reloading, the single placement is the monitor.
        Assert.Equal("sc_monitor", Placement.All.Single().Spec.Id);
    }
}
