/*
 * Holds the state of one on-screen search box and drives it through two per-frame calls a subclass
 * must make: TickOverlay from Update, which asks ComputeBox for the rect, updates focus and edits
 * Query from keyboard input, and DrawOverlay from OnGUI, which paints the rect TickOverlay stored.
 * Typed edits reach the subclass through ApplyQuery and Enter through Commit. The static
 * ScreenRectOf and ScaleOf helpers turn a UI RectTransform into the top-left-origin pixel rect the
 * GUI calls need.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UCMSearch
{
    // Shared base for the search box this plugin draws.
    //
    // The box is drawn with Unity's immediate-mode GUI over the on-screen rect that the subclass
    // computes. It uses a dynamic OS font so Chinese text can be shown. Typed text comes from
    // Input.inputString, and the live IME composition string is shown after it while the box is
    // focused.
    //
    // Subclasses supply where the box goes (ComputeBox), what it filters (ApplyQuery), and
    // optionally a hint and a trailing status string.
    internal abstract class SearchOverlay : MonoBehaviour
    {
        private static readonly Color BoxColor = new Color(0.129f, 0.145f, 0.2f, 0.96f);
        private static readonly Color BorderColor = new Color(0.239f, 0.263f, 0.333f, 1f);
        private static readonly Color TextColor = new Color(0.98f, 0.98f, 0.98f, 1f);
        private static readonly Color HintColor = new Color(0.72f, 0.74f, 0.8f, 1f);
        private static readonly Color CaretColor = new Color(1f, 1f, 1f, 0.9f);

        protected Rect BoxRect;
        /// <summary>
        /// Recomputed by every TickOverlay, so a draw failure only stops painting through
        /// _drawFailed; input and filtering go on in later frames.
        /// </summary>
        protected bool BoxValid;

        protected bool Focused;
        /// <summary>
        /// Holds committed characters only; the live IME composition is read fresh each frame and
        /// never stored here.
        /// </summary>
        protected string Query = string.Empty;

        private GUIStyle _style;
        private GUIStyle _rightStyle;
        private Texture2D _white;
        private float _styleHeight = -1f;
        private bool _drawFailed;

        protected abstract bool ComputeBox(out Rect rect);
        protected abstract string Hint { get; }
        protected abstract void ApplyQuery(string query);
        protected virtual string Status { get { return string.Empty; } }
        protected virtual void Commit() { }

        protected void TickOverlay()
        {
            Rect rect;
            BoxValid = ComputeBox(out rect);
            // A box that cannot be placed also loses focus, so IME composition returns to
            // automatic.
            if (!BoxValid) { SetFocus(false); return; }
            BoxRect = rect;

            HandleInput();
        }

        protected void DrawOverlay()
        {
            if (!BoxValid || _drawFailed) return;
            try
            {
                EnsureResources();
                // Lower depth draws over other OnGUI output, keeping the box on top.
                GUI.depth = -10000;

                // This value is the corner radius, not a border width (the border width is the 0
                // before it, meaning a solid fill). For a 30 px box it is 9; the BoxColor fill
                // inset by 1 px with radius 8 leaves a 1 px BorderColor edge.
                float outline = Mathf.Clamp(BoxRect.height * 0.3f, 4f, 12f);
                GUI.DrawTexture(BoxRect, _white, ScaleMode.StretchToFill, true, 0f, BorderColor, 0f, outline);
                GUI.DrawTexture(new Rect(BoxRect.x + 1f, BoxRect.y + 1f, BoxRect.width - 2f, BoxRect.height - 2f),
                    _white, ScaleMode.StretchToFill, true, 0f, BoxColor, 0f, Mathf.Max(2f, outline - 1f));

                // Horizontal text padding, 30% of the height clamped to 5..18; a 30 px box gets 9
                // px on each side.
                float pad = Mathf.Clamp(BoxRect.height * 0.3f, 5f, 18f);
                Rect textRect = new Rect(BoxRect.x + pad, BoxRect.y + 2f, BoxRect.width - pad * 2f, BoxRect.height - 4f);

                // The in-progress IME composition, appended for rendering only.
                string comp = string.Empty;
                if (Focused)
                {
                    try { comp = Input.compositionString; }
                    catch { comp = string.Empty; }
                }
                string text = Query + comp;

                // A focused empty box shows nothing but the caret, so the hint vanishes as soon as
                // the box is clicked.
                if (text.Length == 0 && !Focused)
                {
                    _style.normal.textColor = HintColor;
                    GUI.Label(textRect, Hint, _style);
                }
                else
                {
                    _style.normal.textColor = TextColor;
                    GUI.Label(textRect, text, _style);

                    // PingPong runs 0 to 1 and back over two seconds, so the caret is shown for
                    // 1.1 s of each 2 s cycle.
                    if (Focused && Mathf.PingPong(Time.unscaledTime, 1f) < 0.55f)
                    {
                        float w = _style.CalcSize(new GUIContent(text)).x;
                        // The caret follows the measured text width but is pinned inside the right
                        // padding once the text overflows and is clipped.
                        float cx = Mathf.Min(textRect.x + w + 1f, BoxRect.xMax - pad - 2f);
                        GUI.DrawTexture(new Rect(cx, BoxRect.y + pad * 0.5f, 2f, BoxRect.height - pad),
                            _white, ScaleMode.StretchToFill, true, 0f, CaretColor, 0f, 1f);
                    }
                }

                string status = Status;
                if (!string.IsNullOrEmpty(status))
                {
                    _rightStyle.normal.textColor = HintColor;
                    // Drawn right-aligned in the same rect as the query, so a long query can run
                    // under it.
                    GUI.Label(textRect, status, _rightStyle);
                }
            }
            catch (Exception e)
            {
                // A broken draw would otherwise be thrown again on every OnGUI for the whole session.
                Plugin.Log.LogError("[search] could not draw the search box: " + e.Message);
                BoxValid = false;
                _drawFailed = true;
            }
        }

        // The text a box should currently display - committed buffer plus any live composition.
        protected string DisplayText()
        {
            string comp = string.Empty;
            if (Focused)
            {
                try { comp = Input.compositionString; }
                catch { comp = string.Empty; }
            }
            // Same rule as DrawOverlay: the hint only while unfocused and empty, otherwise the raw
            // text, even when that is empty.
            return (Query.Length == 0 && comp.Length == 0 && !Focused) ? Hint : (Query + comp);
        }

        private void HandleInput()
        {
            // Each left click anywhere decides focus: inside the box focuses it, outside unfocuses
            // it.
            if (Input.GetMouseButtonDown(0)) SetFocus(ContainsMouse());

            if (!Focused) return;

            bool changed = false;
            // Characters typed since the last frame, processed in order, so typing a, b and then
            // backspace into an empty box leaves "a".
            string typed = Input.inputString;
            if (!string.IsNullOrEmpty(typed))
            {
                for (int i = 0; i < typed.Length; i++)
                {
                    char c = typed[i];
                    if (c == '\b' || c == '\u007f') // backspace or delete
                    {
                        if (Query.Length > 0) { Query = Query.Substring(0, Query.Length - 1); changed = true; }
                    }
                    else if (c == '\n' || c == '\r')
                    {
                        // Commits, drops focus and discards any characters after Enter in this
                        // frame's input.
                        Commit();
                        SetFocus(false);
                        return;
                    }
                    else if (c == '\u001b') // escape
                    {
                        Query = string.Empty;
                        SetFocus(false);
                        ApplyQuery(Query);
                        return;
                    }
                    else if (c >= ' ')
                    {
                        Query += c;
                        changed = true;
                    }
                }
            }

            // Filtering runs once after the whole input string, not per character.
            if (changed) ApplyQuery(Query);

            // Catches Escape even when it does not show up in inputString; the text branch above
            // returns first when it does.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Query = string.Empty;
                SetFocus(false);
                ApplyQuery(Query);
            }
        }

        private bool ContainsMouse()
        {
            Vector2 m = Input.mousePosition;
            // mousePosition has a bottom-left origin; on a 1080 px tall screen, mouse y 1000
            // becomes GUI y 80.
            return BoxRect.Contains(new Vector2(m.x, Screen.height - m.y));
        }

        // Turns IME composition on while focused and back to automatic otherwise.
        protected void SetFocus(bool focused)
        {
            if (Focused == focused) return;
            Focused = focused;
            try { Input.imeCompositionMode = focused ? IMECompositionMode.On : IMECompositionMode.Auto; }
            catch { }
        }

        /// <summary>
        /// Empties the query, drops focus and reapplies, so the subclass sees an empty query.
        /// </summary>
        protected void ClearQuery()
        {
            Query = string.Empty;
            SetFocus(false);
            ApplyQuery(Query);
        }

        private void EnsureResources()
        {
            if (_white == null)
            {
                _white = new Texture2D(1, 1);
                _white.SetPixel(0, 0, Color.white);
                _white.Apply();
                // Tinted per draw call through DrawTexture's color, so one white pixel serves
                // every filled shape; HideAndDontSave keeps it out of scene saves and unloads.
                _white.hideFlags = HideFlags.HideAndDontSave;
            }

            // The font size follows the box height.
            float height = BoxRect.height;
            if (_style == null)
            {
                // GUI.skin is only usable inside OnGUI, which is why styles are built lazily from
                // DrawOverlay.
                _style = new GUIStyle(GUI.skin.label);
                _style.alignment = TextAnchor.MiddleLeft;
                _style.fontStyle = FontStyle.Bold;
                _style.richText = false;
                _style.wordWrap = false;
                _style.clipping = TextClipping.Clip;
                _rightStyle = new GUIStyle(_style);
                _rightStyle.fontStyle = FontStyle.Bold;
                _rightStyle.alignment = TextAnchor.MiddleRight;
                Font guiFont = GetGuiFont();
                if (guiFont != null) { _style.font = guiFont; _rightStyle.font = guiFont; }
            }
            if (!Mathf.Approximately(_styleHeight, height))
            {
                _styleHeight = height;
                // 45% of the box height clamped to 10..26: a 40 px box gives size 18.
                int size = Mathf.RoundToInt(Mathf.Clamp(height * 0.45f, 10f, 26f));
                _style.fontSize = size;
                _rightStyle.fontSize = size;
            }
        }

        private static Font _guiFont;
        private static bool _guiFontTried;

        private static Font GetGuiFont()
        {
            // Static, so the OS font is created at most once per process and shared by every
            // overlay; null means the built-in font stays.
            if (_guiFontTried) return _guiFont;
            _guiFontTried = true;
            try
            {
                _guiFont = Font.CreateDynamicFontFromOSFont(
                    new string[] { "Microsoft YaHei UI", "Microsoft YaHei", "SimHei", "SimSun", "Arial Unicode MS", "Segoe UI", "Arial" }, 16);
                Plugin.LogInfo("[search] overlay font: " + (_guiFont != null ? _guiFont.name : "<built-in>"));
            }
            catch (Exception e)
            {
                Plugin.LogWarn("[search] could not create an OS font, using the built-in one: " + e.Message);
                _guiFont = null;
            }
            return _guiFont;
        }

        // Converts a rect transform's world corners to left-top-origin screen space.
        // Returns false only when the transform has no resolvable on-screen rect.
        // `canvas` selects the camera for ScreenSpace-Camera canvases; pass null for
        // ScreenSpace-Overlay (camera must be null in that case).
        protected static bool ScreenRectOf(RectTransform rt, Canvas canvas, out Rect rect, out float scale)
        {
            // Rects under 2 px on either side count as unresolved. scale is screen pixels per
            // layout unit: a 400-unit-wide rect shown 600 px wide gives 1.5.
            rect = new Rect();
            scale = 1f;
            if (rt == null) return false;

            Camera cam = null;
            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay) cam = canvas.worldCamera;

            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Vector2 p0 = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
            Vector2 p2 = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);

            float x0 = Mathf.Min(p0.x, p2.x), x1 = Mathf.Max(p0.x, p2.x);
            float y0 = Mathf.Min(p0.y, p2.y), y1 = Mathf.Max(p0.y, p2.y);
            if (x1 - x0 < 2f || y1 - y0 < 2f) return false;

            // A collapsed layout width falls back to the screen width, making the scale 1.
            float w = rt.rect.width > 1f ? rt.rect.width : (x1 - x0);
            scale = (x1 - x0) / Mathf.Max(1f, w);

            // Unity gives Y up, GUI gives Y down.
            rect = new Rect(x0, Screen.height - y1, x1 - x0, y1 - y0);
            return true;
        }

        protected static float ScaleOf(RectTransform rt)
        {
            Rect r;
            float s;
            // Assumes an overlay canvas, since no canvas is passed; an unresolvable rect gives 1.
            if (!ScreenRectOf(rt, null, out r, out s)) return 1f;
            return s;
        }
    }
}
