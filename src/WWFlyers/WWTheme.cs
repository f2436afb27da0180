using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace WWFlyers
{
    /// <summary>One visual language for every page and HUD element so settings, lobby, inventory,
    /// loadout and the in-game HUD look like they belong to the same game.</summary>
    ///
    /// Anchoring rule: any RECT THAT PROPORTIONS ARE MEASURED BY must be stretched (anchorMax=(1,1),
    /// sizeDelta = absolute margins). A default bottom-left anchor means every x% / y% read against
    /// the small container box instead of the panel, which is exactly the embedded-overlap bug seen
    /// in the screenshots. That's why the list moved INSIDE the box instead of overlapping it.
    public static class WWTheme
    {
        // Parchment + brass, in the spirit of the game's posters: readable dark ink on warm paper,
        // with saturated team colours for the things that need to register at a glance.
        public static readonly Color Parchment     = new Color(0.87f, 0.80f, 0.64f);
        public static readonly Color ParchmentDark = new Color(0.72f, 0.63f, 0.46f);
        public static readonly Color Ink           = new Color(0.14f, 0.10f, 0.06f);
        public static readonly Color Panel         = new Color(0.13f, 0.11f, 0.08f, 0.88f);
        public static readonly Color Brass         = new Color(0.78f, 0.60f, 0.22f);
        public static readonly Color Blood         = new Color(0.58f, 0.13f, 0.10f);
        public static readonly Color Allies        = new Color(0.35f, 0.55f, 0.95f);
        public static readonly Color Central       = new Color(0.90f, 0.30f, 0.25f);
        public static readonly Color Friend        = new Color(0.36f, 0.66f, 1f);
        public static readonly Color Foe           = new Color(1f, 0.30f, 0.26f);

        public static Color Rel(Team team, Team view)
        {
            if (view == Team.None) return TeamColor(team);      // spectating: fixed colour + name
            return team == view ? Friend : Foe;
        }

        /// <summary>
        /// Any team other than Central or Allies, including None, is gray.
        /// </summary>
        public static Color TeamColor(Team t) => t == Team.Central ? Central : t == Team.Allies ? Allies : Color.gray;
        static Sprite white;

        public static Sprite White
        {
            get
            {
                // The sprite is created once and cached. Unity's null check means a destroyed
                // sprite is rebuilt on the next read.
                if (white == null)
                {
                    var tex = Texture2D.whiteTexture;
                    white = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                return white;
            }
        }

        /// Plain overlay canvas. Overlay mode is exempt from the project-wide Camera-mode
        /// EditorOnly rule because it's a real menu/HUD surface, not a test scaffold.
        public static Canvas MakeCanvas(string name, int order)
        {
            var go = new GameObject(name);
            var c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = order;
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // 0.5 weighs width and height equally when scaling against the 1920×1080 reference.
            scaler.matchWidthOrHeight = 0.5f;
            // Without the raycaster, this canvas's buttons get no pointer events.
            go.AddComponent<GraphicRaycaster>();
            EnsureEventSystem();
            return c;
        }

        /// Every WW canvas needs an event system or its buttons are dead (sliders and mouse wheels
        /// read raw input instead, which is why those half-worked). Spawns one once if missing.
        public static void EnsureEventSystem()
        {
            var es = Object.FindObjectOfType<EventSystem>();
            if (es == null)
            {
                var go = new GameObject("EventSystem");
                go.AddComponent<EventSystem>();
                go.AddComponent<InputSystemUIInputModule>();
            }
        }

        // ---- rects ------------------------------------------------------------

        public static RectTransform Rect(Transform parent, string name,
            Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            // worldPositionStays is false, so the anchors and offsets set below are read against
            // the parent.
            rt.SetParent(parent, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
            return rt;
        }

        /// Fill the parent with zero margins — the only way % children line up with the box.
        public static RectTransform Fill(Transform parent, string name) =>
            Rect(parent, name, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

        /// A row/element at a fraction of the parent with a fixed pixel size.
        public static RectTransform Box(Transform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var rt = Rect(parent, name, anchor, anchor, Vector2.zero, Vector2.zero);
            // The pivot matches the anchor, so pos offsets that same corner. Anchor (1,0) with pos
            // (-20,20) puts the box's bottom-right 20 px in from the parent's bottom-right.
            rt.pivot = anchor;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            return rt;
        }

        // ---- widgets ----------------------------------------------------------

        public static Image Img(Transform parent, string name, Color c)
        {
            // Img always fills its parent, so callers that want a band reset its anchors
            // afterwards.
            var img = Fill(parent, name).gameObject.AddComponent<Image>();
            img.sprite = White;
            img.color = c;
            return img;
        }

        public static Image Backing(RectTransform rt, Color c)
        {
            var img = rt.gameObject.AddComponent<Image>();
            img.sprite = White;
            img.color = c;
            return img;
        }

        public static TextMeshProUGUI Label(Transform parent, string text, float size, Color? color = null,
            TextAlignmentOptions align = TextAlignmentOptions.Center, FontStyles style = FontStyles.Normal)
        {
            var t = Fill(parent, "Label").gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.color = color ?? Parchment;
            t.alignment = align;
            t.fontStyle = style;
            t.enableWordWrapping = true;
            // Plain labels take no pointer hits. MakeInput turns this back on for its typed text.
            t.raycastTarget = false;
            return t;
        }

        public static Button MakeButton(Transform parent, string text, float fontSize,
            UnityAction onClick, Color? fill = null)
        {
            // Cream paper with ink-dark words — the Fallout-menu register. The old view with
            // white-on-green flooded every button in the same colour no matter what it said, so the
            // menus read as one blob.
            var img = Img(parent, "Button", fill ?? ParchmentDark);
            var b = img.gameObject.AddComponent<Button>();
            var cb = b.colors;
            cb.normalColor      = Color.white;
            cb.highlightedColor = new Color(1f, 0.93f, 0.70f);
            cb.selectedColor    = new Color(1f, 0.93f, 0.70f);
            cb.pressedColor     = new Color(0.80f, 0.70f, 0.50f);
            cb.disabledColor    = new Color(0.5f, 0.5f, 0.5f, 0.7f);
            b.colors = cb;
            b.targetGraphic = img;
            // The brass rim and chunky drop shadow give every button weight, so an empty
            // "Offline / Connect" box can never be mistaken for a decorative divider.
            var rim = img.gameObject.AddComponent<Outline>();
            rim.effectColor = Brass;
            rim.effectDistance = new Vector2(2f, -2f);
            // Colour shifts are driven by ButtonHighlight instead because the screen is watched from
            // across the room — three-tone colour swings are unreadable at 1080p distance, so the
            // selected/hovered button also scales up and gets a bold bright rim.
            b.transition = Selectable.Transition.None;
            // This is added after the Outline so ButtonHighlight's Awake finds it and records the
            // brass rim as the resting outline.
            img.gameObject.AddComponent<ButtonHighlight>();
            // SetText finds the label by this name, so renaming it breaks SetText.
            Label(img.transform, text, fontSize, Ink, TextAlignmentOptions.Center, FontStyles.Bold).name = "Text";
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        public static Slider MakeSlider(Transform parent, string name,
            Vector2 anchor, Vector2 pos, Vector2 size, float value, UnityAction<float> onChange)
        {
            var go = Box(parent, name, anchor, pos, size);
            var bg = Img(go, "Bg", new Color(0.30f, 0.25f, 0.16f, 1f));
            // The track is the middle band of the height, 0.38 to 0.62.
            bg.rectTransform.anchorMin = new Vector2(0f, 0.38f);
            bg.rectTransform.anchorMax = new Vector2(1f, 0.62f);

            var fillArea = Rect(go, "FillArea", new Vector2(0f, 0.38f), new Vector2(1f, 0.62f),
                new Vector2(0f, 0f), new Vector2(-14f, 0f));
            var fill = Img(fillArea, "Fill", Brass);
            fill.rectTransform.anchorMin = Vector2.zero;
            // The Slider overwrites the fill's right anchor from its value, so 0.5 is only a
            // starting placeholder.
            fill.rectTransform.anchorMax = new Vector2(0.5f, 1f);

            // Full-height handle area with the handle stretched to match. With the default
            // bottom-left anchor the thumb sat in a corner, looking like unstyled stock widget.
            var handleArea = Rect(go, "HandleArea", Vector2.zero, Vector2.one,
                new Vector2(7f, 0f), new Vector2(-7f, 0f));
            var handle = Img(handleArea, "Handle", Parchment);
            var hrt = handle.rectTransform;
            // The Slider drives the handle's x anchors from the value. The 10 to 90% height band
            // and 18 px width stay.
            hrt.anchorMin = new Vector2(0.5f, 0.10f);
            hrt.anchorMax = new Vector2(0.5f, 0.90f);
            hrt.sizeDelta = new Vector2(18f, 0f);
            var hrim = handle.gameObject.AddComponent<Outline>();
            hrim.effectColor = Ink;
            hrim.effectDistance = new Vector2(2f, -2f);

            var s = go.gameObject.AddComponent<Slider>();
            s.fillRect = fill.rectTransform;
            s.handleRect = hrt;
            s.targetGraphic = handle;
            s.direction = Slider.Direction.LeftToRight;
            s.minValue = 0f;
            s.maxValue = 1f;
            // The value is set before the listener is attached, so the initial value doesn't fire
            // onChange.
            s.value = value;
            s.transition = Selectable.Transition.None;
            if (onChange != null) s.onValueChanged.AddListener(onChange);
            return s;
        }

        /// Re-tint a WW button — mindful that keyboard/gamepad ALSO lights the ButtonHighlight
        /// target, so plain colour wars on the Image are unreadable. Pass the theme colour here.
        public static void SetButtonColor(Button b, Color c)
        {
            // The colour goes through SetBase when present, so a selected button keeps its glow
            // and shows the new colour once it unlights.
            var hl = b.GetComponent<ButtonHighlight>();
            if (hl != null) hl.SetBase(c);
            else b.GetComponent<Image>().color = c;
        }

        public static void SetText(Button b, string text)
        {
            // This works only on buttons with a child named "Text", as MakeButton builds them.
            // Without one, Find returns null and this throws.
            b.transform.Find("Text").GetComponent<TMP_Text>().text = text;
        }

        // ---- text fields ------------------------------------------------------

        /// The game has NO default TMP text-field prefab, so the old code's
        /// TMP_InputField.textComponent was null and no typing ever reached the field. This one
        /// builds a parchment box with an inset viewport that CLIPS the text, and both the
        /// normal and placeholder labels, which is what TMP input fields require to work at all.
        public static TMP_InputField MakeInput(Transform parent, string placeholder, string initial,
            int maxChars = 40)
        {
            var box = Img(parent, "Input", new Color(0.93f, 0.88f, 0.74f));
            var f = box.gameObject.AddComponent<TMP_InputField>();
            var rim = box.gameObject.AddComponent<Outline>();
            rim.effectColor = Brass;
            rim.effectDistance = new Vector2(2f, -2f);

            var viewport = Rect(box.transform, "Viewport", Vector2.zero, Vector2.one,
                new Vector2(14f, 6f), new Vector2(-14f, -6f));
            // RectMask2D clips the text to the viewport, inset 14 px sideways and 6 px vertically.
            viewport.gameObject.AddComponent<RectMask2D>();

            var text = Label(viewport, "", 30f, Ink, TextAlignmentOptions.Left);
            var ph = Label(viewport, placeholder, 30f,
                new Color(0.40f, 0.33f, 0.20f, 0.7f), TextAlignmentOptions.Left, FontStyles.Italic);
            text.raycastTarget = true;   // the field's own raycaster, so clicking the box focuses it

            f.textViewport = viewport;
            f.textComponent = text;
            f.placeholder = ph;
            f.characterLimit = maxChars;
            // A null initial text becomes empty.
            f.text = initial ?? "";
            f.lineType = TMP_InputField.LineType.SingleLine;
            return f;
        }
    }

    /// Selection feedback that reads at couch distance: scale up + a bold rimmed fill + a strong
    /// drop shadow when pointed at or selected, returning to the resting button (team colours etc.)
    /// when neither. TMP input fields have no sprite swap and ColorTint is invisible from across
    /// the room, so this is the one mechanism all the lobby widgets share.
    public class ButtonHighlight : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        static readonly Color Gold = new Color(1f, 0.84f, 0.28f);
        Image img; Outline ol; Button btn;
        Vector3 baseScale = Vector3.one;
        Color baseColor, baseOutline; Vector2 baseDist;
        bool lit, hovered, selected;
        float fadedFrom;        // the resting alpha before a disabled fade, 0 when not faded

        void Awake()
        {
            img = GetComponent<Image>(); ol = GetComponent<Outline>(); btn = GetComponent<Button>();
            // Resting colour, outline and scale are captured here. An Image must already be on the
            // object, and an Outline must be added before this component to be restored.
            baseColor = img.color;
            baseOutline = ol != null ? ol.effectColor : Color.clear;
            baseDist = ol != null ? ol.effectDistance : Vector2.zero;
            baseScale = transform.localScale;
        }

        /// <summary>
        /// Both flags are cleared so a button disabled while selected comes back unlit.
        /// </summary>
        void OnDisable() { hovered = selected = false; Refresh(); }

        void Update()
        {
            // Lobby widgets flip interactable AFTER Awake/OnEnable (role gating), so fade disabled
            // buttons right away — otherwise the spectator role keeps Host's button looking lit.
            // Only once, and never while this button is the selected focus (so a team-locked
            // spectator's highlighted button still reads as selected — the lock itself dims it).
            if (btn != null && !btn.interactable && !lit)
            {
                var c = img.color;
                // The fade applies only above 0.55 alpha, so a button already at 0.5 isn't faded
                // again. fadedFrom keeps the resting alpha to restore.
                if (c.a > 0.55f) { fadedFrom = baseColor.a; baseColor.a = 0.5f; img.color = new Color(c.r, c.g, c.b, 0.5f); }
            }
            else if (btn != null && btn.interactable && fadedFrom > 0f)
            {   // enabled again: back to the resting alpha
                baseColor.a = fadedFrom; fadedFrom = 0f;
                // While lit, the glow stays. Refresh shows the restored baseColor when the button
                // unlights.
                if (!lit) img.color = baseColor;
            }
        }

        /// Change the button's resting team colour without losing the selection glow.
        public void SetBase(Color c)
        {
            baseColor = c; fadedFrom = 0f;
            if (img == null) img = GetComponent<Image>();
            // A lit button keeps its 80% gold mix over the new base.
            if (img != null) img.color = lit ? Color.Lerp(baseColor, Gold, 0.8f) : baseColor;
        }

        void Refresh()
        {
            // Only selection lights a button. Hovering lights it by moving the selection in
            // OnPointerEnter, and a non-interactable button never lights.
            bool on = selected && (btn == null || btn.interactable);
            // Refresh acts only on a change, so the 1.05 scale is always taken from the Awake
            // scale, and an unlit button's colour isn't reset on every call.
            if (on == lit) return;
            lit = on;
            if (lit)
            {
                img.color = Color.Lerp(baseColor, Gold, 0.8f);
                if (ol != null) { ol.effectColor = Color.white; ol.effectDistance = new Vector2(5f, -5f); }
                transform.localScale = baseScale * 1.05f;
            }
            else
            {
                img.color = baseColor;
                if (ol != null) { ol.effectColor = baseOutline; ol.effectDistance = baseDist; }
                transform.localScale = baseScale;
            }
        }

        public void OnSelect(BaseEventData e)   { selected = true;  Refresh(); }
        public void OnDeselect(BaseEventData e) { selected = false; Refresh(); }
        // Hovering also MOVES the selection, so a gamepad/arrow player's last aim never lingers as a
        // second highlighted element. Mouse-only users were unaffected.
        public void OnPointerEnter(PointerEventData e)
        {
            hovered = true;
            var es = EventSystem.current;
            // Only interactable buttons take the selection on hover.
            if (es != null && btn != null && btn.interactable) es.SetSelectedGameObject(gameObject);
            Refresh();
        }
        public void OnPointerExit(PointerEventData e)  { hovered = false; Refresh(); }
    }
}
