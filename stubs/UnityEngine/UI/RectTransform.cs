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
                var c = GetComponent<Canvas>();
                if (c != null && c.isRootCanvas) { var s = new Vector2(Screen.width, Screen.height) / c.scaleFactor; return new Rect(-s * 0.5f, s); }
                var p = parent as RectTransform;
                var sz = (p != null ? p.rect.size : Vector2.zero) * (aMax - aMin) + size;
                return new Rect(-sz * piv, sz);
            }
        }

        // Maps this rect's local space to screen pixels (origin bottom-left): screen = origin + scale * local.
        internal bool Frame(out Vector2 origin, out Vector2 scale)
        {
            var c = GetComponent<Canvas>();
            if (c != null && c.isRootCanvas)
            {
                origin = new Vector2(Screen.width, Screen.height) * 0.5f; scale = Vector2.one * c.scaleFactor;
                return true;
            }
            origin = Vector2.zero; scale = Vector2.one;
            if (!(parent is RectTransform p) || !p.Frame(out var po, out var ps)) return false;
            var pr = p.rect;
            var local = pr.position + pr.size * (aMin + (aMax - aMin) * piv) + pos;
            origin = po + ps * local;
            scale = ps * new Vector2(localScale.x, localScale.y);
            return true;
        }

        internal Rect ScreenRect()
        {
            if (!Frame(out var o, out var s)) return new Rect(-1e9f, -1e9f, 0, 0);
            var r = rect;
            return new Rect(o + s * r.position, s * r.size);
        }
    }
}
