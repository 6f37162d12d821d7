using UnityEngine;

namespace ZenroLix;

// Immediate-mode drawing for OnGUI.
internal static class Ui
{
    private static GUIStyle _style;
    private static Texture2D _white;

    /// <summary>
    /// GUI.skin can only be read inside OnGUI, so the style is made from it here, once.
    /// </summary>
    public static void Capture()
    {
        if (_style == null)
        {
            _style = new GUIStyle(GUI.skin.label);
        }
        if (_white == null)
        {
            _white = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            _white.SetPixel(0, 0, Color.white);
            _white.Apply();
            _white.hideFlags = HideFlags.DontUnloadUnusedAsset;
        }
    }

    /// <summary>
    /// A solid box: the white texture tinted through GUI.color.
    /// </summary>
    public static void Fill(Rect r, Color c)
    {
        var old = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(r, _white);
        GUI.color = old;
    }

    public static void Picture(Rect r, Texture t)
    {
        if (t != null)
        {
            GUI.DrawTexture(r, t);
        }
    }

    public static void Text(Rect r, string text, int size, Color color, TextAnchor anchor, bool bold, bool shadow)
    {
        _style.fontSize = size;
        _style.alignment = anchor;
        _style.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
        if (shadow)
        {
            // The shadow sits 2 px down and right, so light text stays readable on a bright scene.
            _style.normal.textColor = new Color(0f, 0f, 0f, color.a * 0.8f);
            GUI.Label(new Rect(r.x + 2f, r.y + 2f, r.width, r.height), text, _style);
        }
        _style.normal.textColor = color;
        GUI.Label(r, text, _style);
    }
}
