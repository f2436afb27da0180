// Stand-in for IMGUI (GUI, GUIStyle, Event, ...), Cursor, Font and Sprite: values kept, nothing drawn; text sizes from a per-character estimate.
using System.Text.RegularExpressions;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum CursorLockMode { None, Locked }
    public static partial class Cursor
    {
        /// <summary>
        /// Both properties only store the value: no system cursor is locked or hidden, unlike
        /// Unity.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public partial class Font : Object
    {
        public int fontSize { get; private set; }
        /// <summary>
        /// No system font is loaded, so the result only carries the given name and size, where
        /// Unity looks the font up on the system.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname, fontSize = size };
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter }
    public enum TextClipping { Overflow }
    public enum FontStyle { Normal, Bold }
    public enum ScaleMode { StretchToFill }
    public enum EventType { MouseDown, Repaint }

    // Text size estimate shared by TMP and IMGUI: half the font size per character, greedy word wrap.
    internal static class TextEstimate
    {
        static readonly Regex tags = new Regex("<[^>]*>");
        internal static string Plain(string s) => tags.Replace(s ?? "", "");
        internal static Vector2 Measure(string s, float size, float width, bool wrap, float lineHeight = 1.2f)
        {
            float cw = size * 0.5f, widest = 0f; int lines = 0;
            foreach (var para in (s ?? "").Split('\n'))
            {
                float w = 0f; lines++;
                foreach (var word in para.Split(' '))
                {
                    float ww = word.Length * cw, next = w > 0 ? w + cw + ww : ww;
                    if (wrap && width > 0 && w > 0 && next > width) { widest = Mathf.Max(widest, w); lines++; w = ww; }
                    else w = next;
                }
                widest = Mathf.Max(widest, w);
            }
            return new Vector2(widest, lines * size * lineHeight);
        }
    }

    public partial class GUIContent
    {
        public string text { get; set; }
        public GUIContent(string text) => this.text = text;
        public static GUIContent none => new GUIContent("");
    }

    public partial class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public partial class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment; clipping = other.clipping; fontSize = other.fontSize; fontStyle = other.fontStyle; richText = other.richText; wordWrap = other.wordWrap;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; private set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public bool richText { get; set; } = true;
        public bool wordWrap { get; set; }
        public float CalcHeight(GUIContent content, float width)
        {
            string s = content?.text ?? "";
            // The height is an estimate, not Unity's font measurement: fontSize 0 counts as 13, so
            // with no padding one line is 13 × 1.2 = 15.6 and each wrapped line adds the same.
            return TextEstimate.Measure(richText ? TextEstimate.Plain(s) : s, fontSize > 0 ? fontSize : 13, width - padding.horizontal, wordWrap).y + padding.vertical;
        }
    }

    public partial class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter, padding = new RectOffset(4, 4, 4, 4), wordWrap = true };
        public GUIStyle label { get; set; } = new GUIStyle { padding = new RectOffset(2, 2, 1, 2), wordWrap = true };
    }

    public static partial class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin();
        /// <summary>
        /// These draw nothing, unlike Unity, where they render during OnGUI.
        /// </summary>
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
    }

    public static partial class GUIUtility
    {
        /// <summary>
        /// The copy buffer is held in memory only, not in the system clipboard as in Unity.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    // The event of the current OnGUI pass: one repaint per frame, mouse in GUI coordinates (y down).
    public sealed partial class Event
    {
        static readonly Event cur = new Event { type = EventType.Repaint };
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public static Event current
        {
            // Every access returns the same object with its mouse position read again, whereas
            // Unity also passes layout and input events.
            get { var m = Mouse.current.position.ReadValue(); cur.mousePosition = new Vector2(m.x, Screen.height - m.y); return cur; }
        }
    }
}
