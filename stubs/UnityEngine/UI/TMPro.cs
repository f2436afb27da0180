// Stand-in for TextMeshPro: text components keeping every property, a per-character size estimate, and TMP_InputField editing/focus/events.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using KeyId = UnityEngine.InputSystem.Key;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025
    }
    [System.Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }
    public enum TextOverflowModes { Overflow, Truncate }

    public partial class TMP_FontAsset : ScriptableObject
    {
        public Font sourceFontFile { get; private set; }
        /// <summary>
        /// Only wraps the font and copies its name. Unlike TextMeshPro, no glyph atlas or material
        /// is built.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font) => font == null ? null : new TMP_FontAsset { sourceFontFile = font, name = font.name };
    }

    public partial class TMP_Text : MaskableGraphic
    {
        internal static readonly List<TMP_Text> all = new List<TMP_Text>();
        string txt = "";
        public TMP_Text() => all.Add(this);
        public virtual string text { get => txt; set => txt = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public FontStyles fontStyle { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var m = margin;
            // The size comes from a per-character estimate rather than font glyph metrics, so it
            // only approximates what TextMeshPro would return.
            var s = TextEstimate.Measure(richText ? TextEstimate.Plain(text) : text, fontSize, width > 0 ? width - m.x - m.z : 0f, enableWordWrapping, 1.2f + lineSpacing * 0.01f);
            return new Vector2(s.x + m.x + m.z, s.y + m.y + m.w);
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum LineType { SingleLine, MultiLineNewline }
        public class SubmitEvent : UnityEvent<string> { }
        static TMP_InputField focused;
        readonly Queue<int> pending = new Queue<int>();
        string txt = "", original = "";
        bool allowInput, selectAll, canceled;
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public bool isFocused => allowInput;
        public string text
        {
            get => txt;
            set
            {
                txt = value ?? "";
                if (characterLimit > 0 && txt.Length > characterLimit) txt = txt.Substring(0, characterLimit);
                if (textComponent != null) textComponent.text = txt;
                if (placeholder != null) placeholder.enabled = txt.Length == 0;
            }
        }

        public void ActivateInputField()
        {
            if (allowInput || textComponent == null) return;
            allowInput = true; canceled = false; original = txt; selectAll = true;
            pending.Clear();
            focused = this;
        }

        public void DeactivateInputField()
        {
            if (!allowInput) return;
            allowInput = false;
            if (focused == this) focused = null;
            if (canceled) text = original;
            if (IsInteractable()) onEndEdit.Invoke(txt);
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !isFocused) ActivateInputField(); }
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            EventSystem.current?.SetSelectedGameObject(gameObject, eventData);
            ActivateInputField();
        }
        void OnDisable() => DeactivateInputField();

        // Keyboard text and key presses reach the focused field as hardware events and are handled in the UI module's update.
        internal static void Char(char c) { if (focused != null && focused.allowInput) focused.pending.Enqueue(c); }
        internal static void Key(KeyId k) { if (focused != null && focused.allowInput) focused.pending.Enqueue(-(int)k); }

        /// <summary>
        /// Handles only Enter, Escape, Backspace and printable characters added at the end. Unlike
        /// TextMeshPro, there is no caret, no cursor movement, no Delete and no partial selection.
        /// </summary>
        internal void Pump()
        {
            while (pending.Count > 0 && allowInput)
            {
                int e = pending.Dequeue();
                if (e == -(int)KeyId.Enter || e == -(int)KeyId.NumpadEnter)
                {
                    if (lineType == LineType.MultiLineNewline) { Insert('\n'); continue; }
                    onSubmit.Invoke(txt);
                    DeactivateInputField();
                }
                else if (e == -(int)KeyId.Escape) { canceled = true; DeactivateInputField(); }
                else if (e == -(int)KeyId.Backspace) { text = selectAll ? "" : txt.Length > 0 ? txt.Substring(0, txt.Length - 1) : txt; selectAll = false; }
                else if (e > 0 && !char.IsControl((char)e)) Insert((char)e);
            }
        }

        void Insert(char c)
        {
            if (selectAll) { txt = ""; selectAll = false; }
            if (characterLimit > 0 && txt.Length >= characterLimit) { text = txt; return; }
            text = txt + c;
        }
    }
}
