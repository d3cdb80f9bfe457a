// Stand-in for the Unity engine, not Unity itself: immediate-mode GUI and input. GUI renders nothing;
// it keeps what the last frame drew so a host can read it. Input holds what a host sets for the
// current frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill }
    public enum TextAnchor { MiddleLeft, MiddleRight }
    public enum FontStyle { Bold }
    public enum TextClipping { Clip }
    public enum HideFlags { HideAndDontSave }
    public enum KeyCode { Escape }
    public enum IMECompositionMode { Auto, On }

    public static class GUI
    {
        // The stand-in's own, not Unity's: the rects of the textures drawn in the last frame, and the
        // texts of its labels, each in drawing order.
        public static readonly List<Rect> Rects = new List<Rect>();
        public static readonly List<string> Labels = new List<string>();

        public static int depth { get; set; }
        public static GUISkin skin { get; } = new GUISkin();

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend,
            float imageAspect, Color color, float borderWidth, float borderRadius)
        {
            Rects.Add(position);
        }

        public static void Label(Rect position, string text, GUIStyle style) { Labels.Add(text); }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIContent
    {
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { normal = new GUIStyleState(); }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            richText = other.richText;
            wordWrap = other.wordWrap;
            clipping = other.clipping;
            font = other.font;
            fontSize = other.fontSize;
        }

        public GUIStyleState normal { get; private set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }

        // No glyphs here: each character counts as half the font size wide.
        public Vector2 CalcSize(GUIContent content) { return new Vector2(content.text.Length * fontSize * 0.5f, fontSize); }
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public sealed class Font : Object
    {
        // There are no OS fonts here: the font takes the first name asked for.
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) { return new Font { name = fontnames[0] }; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        private static bool _leftDown;

        // Set by a host for the current frame (the composition stays until it is set again).
        public static string inputString { get; set; } = string.Empty;
        public static string compositionString { get; set; } = string.Empty;
        public static Vector3 mousePosition { get; set; }
        public static IMECompositionMode imeCompositionMode { get; set; }

        public static bool GetMouseButtonDown(int button) { return button == 0 && _leftDown; }
        public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }

        // The stand-in's own, not Unity's: a left click at a screen point (Y up) in this frame.
        public static void Click(Vector3 position)
        {
            mousePosition = position;
            _leftDown = true;
        }

        // The stand-in's own, not Unity's: a key pressed in this frame.
        public static void PressKey(KeyCode key) { KeysDown.Add(key); }

        internal static void EndFrame()
        {
            inputString = string.Empty;
            _leftDown = false;
            KeysDown.Clear();
        }
    }
}
