// Stand-in for Unity's RectTransform: anchors, offsets, pivot and the rect laid out from the parent (screen rects for raycasts).
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), pos, size = new Vector2(100f, 100f), piv = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get => aMin; set => aMin = value; }
        public Vector2 anchorMax { get => aMax; set => aMax = value; }
        public Vector2 anchoredPosition { get => pos; set => pos = value; }
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Vector2 pivot { get => piv; set => piv = value; }
        public Vector2 offsetMin
        {
            get => pos - size * piv;
            set { var o = value - offsetMin; size -= o; pos += o * (Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get => pos + size * (Vector2.one - piv);
            set { var o = value - offsetMax; size += o; pos += o * piv; }
        }

        // Local rect around the pivot; a root canvas spans the screen divided by its scale factor.
        public Rect rect
        {
            get
            {
                if (Layout(out var r, out _, out _)) return r;
                var sz = (parent is RectTransform p ? p.rect.size : Vector2.zero) * (aMax - aMin) + size;
                return new Rect(-sz * piv, sz);
            }
        }

        // Lays this rect out in its parent's local rect pr, whose local space maps to screen pixels as po + ps * local:
        // gives this local rect r and its own mapping (o, s). Screen origin is bottom-left.
        internal void Place(Rect pr, Vector2 po, Vector2 ps, out Rect r, out Vector2 o, out Vector2 s)
        {
            var sz = pr.size * (aMax - aMin) + size;
            r = new Rect(-sz * piv, sz);
            o = po + ps * (pr.position + pr.size * (aMin + (aMax - aMin) * piv) + pos);
            s = ps * new Vector2(localScale.x, localScale.y);
        }

        internal bool Layout(out Rect r, out Vector2 o, out Vector2 s)
        {
            var c = GetComponent<Canvas>();
            if (c != null && c.isRootCanvas)
            {
                float f = c.scaleFactor;
                var screen = new Vector2(Screen.width, Screen.height);
                r = new Rect(-screen / f * 0.5f, screen / f); o = screen * 0.5f; s = Vector2.one * f;
                return true;
            }
            r = default; o = s = Vector2.zero;
            if (!(parent is RectTransform p) || !p.Layout(out var pr, out var po, out var ps)) return false;
            Place(pr, po, ps, out r, out o, out s);
            return true;
        }

        internal Rect ScreenRect() => Layout(out var r, out var o, out var s) ? new Rect(o + s * r.position, s * r.size) : new Rect(-1e9f, -1e9f, 0, 0);
    }
}
