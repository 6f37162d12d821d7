// Stand-in for Unity's input, time, screen and immediate-mode GUI, and the Input System's mouse. The
// stand-in game sets the keys and buttons of each frame; GUI.Label and GUI.DrawTexture record what
// the frame drew, in order, for the game to print.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only a few keys, numbered from zero, where Unity's KeyCode has many more and gives Space 32
    /// and A 97.
    /// </summary>
    public enum KeyCode
    {
        None, Space, Return, Tab, Escape,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        internal static readonly bool[] ButtonsDown = new bool[3], ButtonsHeld = new bool[3];

        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => ButtonsDown[button];
        public static bool GetMouseButton(int button) => ButtonsHeld[button];
    }

    // Sixty frames a second.
    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime => frameCount / 60f;
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1920 by 1080 here, where Unity reports the current window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            normal.textColor = other.normal.textColor;
        }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { fontSize = 13 };
    }

    public static class GUI
    {
        internal static readonly List<string> Drawn = new List<string>();
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text, GUIStyle style)
            => Drawn.Add($"text {position} {style.normal.textColor}{(style.fontStyle == FontStyle.Bold ? " bold" : "")}: {text}");

        public static void DrawTexture(Rect position, Texture image)
            => Drawn.Add($"picture {position} {color}: {image?.picture}");
    }
}

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        private readonly int _button;
        internal ButtonControl(int button) { _button = button; }
        public bool isPressed => Input.ButtonsHeld[_button];
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl rightButton { get; } = new ButtonControl(1);
    }
}
