using UnityEngine;

namespace ZenroLix;

// The one place that reads keys and mouse buttons; the other kits' input calls forward here.
internal static class InputUtil
{
    /// <summary>
    /// True only on the frame the key goes down.
    /// </summary>
    public static bool Down(KeyCode key) => Input.GetKeyDown(key);

    /// <summary>
    /// True only on the frame the button goes down: 0 is left, 1 is right.
    /// </summary>
    public static bool MouseDown(int button) => Input.GetMouseButtonDown(button);
}
