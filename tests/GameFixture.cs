using System;
using System.IO;
using System.Linq;
using Hosts;
using MelonLoader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// The mod's state is static, as in the game: the stand-in loader starts it once, in a folder of its
// own whose preferences halve the prices.
public sealed class GameFixture
{
    public string StartOutput { get; }

    public GameFixture()
    {
        var dir = Path.Combine(Path.GetTempPath(), "security-cameras-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "UserData"));
        File.WriteAllText(Path.Combine(dir, "UserData", "MelonPreferences.cfg"), "[SecurityCameras]\nPriceMultiplier = 0.5\n");
        Directory.SetCurrentDirectory(dir);
        World.Start(Path.Combine(AppContext.BaseDirectory, "SecurityCameras.dll"), new string[0]);
        StartOutput = World.TakeOutput();
    }
}

[CollectionDefinition("game")]
public sealed class GameCollection : ICollectionFixture<GameFixture> { }

// Each test starts from the menu with a fresh save folder and the default preferences.
[Collection("game")]
public abstract class GameTest
{
    protected GameTest()
    {
        Run("menu");
        if (Directory.Exists("Saves")) Directory.Delete("Saves", true);
        MelonDebug.Enabled = false;
        Pref<int>("ViewerLayout").Value = 1;
        Pref<bool>("NightVision").Value = true;
    }

    protected static MelonPreferences_Entry<T> Pref<T>(string id) => MelonPreferences.GetCategory("SecurityCameras").GetEntry<T>(id);

    protected static string Run(params string[] lines) => string.Concat(lines.Select(Commands.Run));

    protected static string Gui() => Commands.Run("gui");

    // Buys one and mounts it on the wall ahead of feet at (x, 0, z), eyes turned to yaw.
    protected static string Mount(string id, int x, int z, int yaw)
        => Run("buy " + id, "equip " + id, $"pos {x} 0 {z}", $"look {yaw} 0", "click", "wait 0.1");

    // Cameras on the south and east walls, a monitor on the north wall, seen from 2 m.
    protected static void Room()
    {
        Mount("sc_camera", 0, -3, 180);
        Mount("sc_camera", 3, 0, 90);
        Mount("sc_monitor", 0, 3, 0);
    }
}
