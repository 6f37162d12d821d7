using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZenroLix;

namespace FybCommon;

// The calls shared with the author's other mods; they forward to the kit.
internal static class FortifyApi
{
    /// <summary>
    /// The icon name that the kit's notifications carry, e.g. "cctvcamera".
    /// </summary>
    internal static string NotifyIcon { get; private set; }

    /// <summary>
    /// A game is loaded and the local player is in it.
    /// </summary>
    public static bool InGame => SceneManager.GetActiveScene().name == "Main" && Player.Local != null;

    public static bool KeyDown(KeyCode key) => InputUtil.Down(key);

    public static void SetNotifyIcon(string name) => NotifyIcon = name;

    public static void UiFill(Rect r, Color c) => Ui.Fill(r, c);
}
