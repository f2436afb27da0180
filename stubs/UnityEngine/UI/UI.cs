// Stand-in for uGUI (Canvas, CanvasGroup and UnityEngine.UI widgets): state kept, selection/navigation, click/submit and slider events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Only screen space overlay exists here. Unity also has camera and world space canvases.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay }

    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        internal static readonly List<Canvas> all = new List<Canvas>();
        public Canvas() => all.Add(this);
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public float scaleFactor { get { var s = GetComponent<UI.CanvasScaler>(); return s != null && s.enabled && isRootCanvas ? s.Factor() : 1f; } }
    }

    public partial class CanvasRenderer : Component { }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;

        // Does the group chain above t let raycasts (or interaction) through?
        internal static bool Allows(Transform t, bool interaction)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !(interaction ? g.interactable : g.blocksRaycasts)) return false;
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
        internal float Factor()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return 1f;
            float lw = System.MathF.Log2(Screen.width / referenceResolution.x), lh = System.MathF.Log2(Screen.height / referenceResolution.y);
            return Mathf.Pow(2, lw + (lh - lw) * matchWidthOrHeight);
        }
    }

    public partial class GraphicRaycaster : UIBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public partial class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public partial class MaskableGraphic : Graphic { }
    public partial class Image : MaskableGraphic { public Sprite sprite { get; set; } }
    public partial class RawImage : MaskableGraphic { public Texture texture { get; set; } }
    public partial class RectMask2D : UIBehaviour { }

    public partial class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
    public partial class Outline : Shadow { }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
        };
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public partial class Selectable : UIBehaviour, IPointerDownHandler, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint }
        internal static readonly List<Selectable> all = new List<Selectable>();
        public Selectable() => all.Add(this);
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Graphic targetGraphic { get; set; }
        /// <summary>
        /// Colors and the ColorTint transition are only stored. Unlike Unity, targetGraphic is
        /// never tinted on hover, press, selection or disable.
        /// </summary>
        public Transition transition { get; set; } = Transition.ColorTint;
        public bool IsInteractable() => interactable && CanvasGroup.Allows(transform, true);

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData)
        {
            var sel = eventData.moveDir == MoveDirection.None ? null : Find(Dir(eventData.moveDir));
            if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
        }

        internal static Vector2 Dir(MoveDirection d) => d == MoveDirection.Left ? new Vector2(-1, 0) : d == MoveDirection.Right ? new Vector2(1, 0)
                                                      : d == MoveDirection.Up ? new Vector2(0, 1) : new Vector2(0, -1);

        // Automatic navigation: the best-scoring selectable in that direction (screen space, as Unity's FindSelectable).
        internal Selectable Find(Vector2 dir)
        {
            var flag = dir.x != 0 ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical;
            // Explicit navigation never moves here, because this Navigation has no selectOnLeft,
            // selectOnRight, selectOnUp or selectOnDown targets, which Unity's has.
            if (navigation.mode == Navigation.Mode.Explicit || (navigation.mode & flag) == 0 || !(transform is RectTransform mt)) return null;
            var me = mt.ScreenRect();
            var from = me.center + me.size * dir * 0.5f;
            Selectable best = null; float score = 0f;
            all.RemoveAll(s => s == null);
            foreach (var s in all)
            {
                if (s == this || !s.isActiveAndEnabled || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None || !(s.transform is RectTransform rt)) continue;
                var v = rt.ScreenRect().center - from;
                float dot = Vector2.Dot(dir, v);
                if (dot <= 0) continue;
                float sc = dot / v.sqrMagnitude;
                if (sc > score) { score = sc; best = s; }
            }
            return best;
        }
    }

    public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
        void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public partial class Toggle : Selectable { }

    public partial class Slider : Selectable, IDragHandler
    {
        /// <summary>
        /// There is no BottomToTop, unlike Unity's Slider.Direction.
        /// </summary>
        public enum Direction { LeftToRight, RightToLeft, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }
        RectTransform fill, handle;
        float min, max = 1f, val;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public RectTransform fillRect { get => fill; set { fill = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => handle; set { handle = value; UpdateVisuals(); } }
        public Direction direction { get; set; }
        public float minValue { get => min; set { min = value; Set(val); UpdateVisuals(); } }
        public float maxValue { get => max; set { max = value; Set(val); UpdateVisuals(); } }
        public float value { get => Mathf.Clamp(val, min, max); set => Set(value); }
        public float normalizedValue { get => min == max ? 0 : Mathf.InverseLerp(min, max, value); set => this.value = Mathf.Lerp(min, max, value); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        bool Horizontal => direction == Direction.LeftToRight || direction == Direction.RightToLeft;
        bool Reverse => direction == Direction.RightToLeft || direction == Direction.TopToBottom;

        void Set(float input, bool send = true)
        {
            float v = Mathf.Clamp(input, min, max);
            if (val == v) return;
            val = v;
            UpdateVisuals();
            if (send) onValueChanged.Invoke(v);
        }

        void UpdateVisuals()
        {
            int axis = Horizontal ? 0 : 1;
            float n = Reverse ? 1f - normalizedValue : normalizedValue;
            if (fill != null) { fill.anchorMin = Reverse ? At(Vector2.zero, axis, n) : Vector2.zero; fill.anchorMax = Reverse ? Vector2.one : At(Vector2.one, axis, n); }
            if (handle != null) { handle.anchorMin = At(Vector2.zero, axis, n); handle.anchorMax = At(Vector2.one, axis, n); }
        }

        static Vector2 At(Vector2 v, int axis, float x) => axis == 0 ? new Vector2(x, v.y) : new Vector2(v.x, x);
        bool MayDrag(PointerEventData e) => IsActive() && IsInteractable() && e.button == PointerEventData.InputButton.Left;
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            UpdateDrag(eventData);
        }
        public virtual void OnDrag(PointerEventData eventData) { if (MayDrag(eventData)) UpdateDrag(eventData); }
        void UpdateDrag(PointerEventData e)
        {
            var area = (handle != null ? handle.parent : fill != null ? fill.parent : null) as RectTransform;
            if (area == null) return;
            var r = area.ScreenRect();
            // The value jumps to the pointer even when the handle itself is pressed. Unity keeps
            // the press offset on the handle so it does not jump.
            float n = Horizontal ? Mathf.InverseLerp(r.xMin, r.xMax, e.position.x) : Mathf.InverseLerp(r.yMin, r.yMax, e.position.y);
            normalizedValue = Reverse ? 1f - n : n;
        }

        public override void OnMove(AxisEventData eventData)
        {
            var d = eventData.moveDir;
            bool along = Horizontal ? d == MoveDirection.Left || d == MoveDirection.Right : d == MoveDirection.Up || d == MoveDirection.Down;
            if (!IsActive() || !IsInteractable() || !along) { base.OnMove(eventData); return; }
            if (Find(Dir(d)) != null) { base.OnMove(eventData); return; }
            bool up = d == MoveDirection.Right || d == MoveDirection.Up;
            Set(value + (up != Reverse ? 1f : -1f) * (max - min) * 0.1f);
        }
    }
}
