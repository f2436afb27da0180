// Stand-in for Unity's Transform: local TRS, parent chain, world pose math, sibling order and enumeration.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        bool dirty = true;
        internal long stamp;   // new on every recompute of the cached world pose below
        static long clock;
        Vector3 wpos, wx, wy, wz, wls;
        Quaternion wrot;

        public Vector3 localPosition { get => lp; set { lp = value; Changed(); } }
        public Quaternion localRotation { get => lr; set { lr = Norm(value); Changed(); } }
        public Vector3 localScale { get => ls; set { ls = value; Changed(); } }

        // The world pose is cached; a change marks this subtree stale (a stale node's children are stale too).
        internal void Changed() { if (dirty) return; dirty = true; foreach (var c in children) c.Changed(); }
        internal void World()
        {
            if (!dirty) return;
            Vector3 p = lp, x = lr * new Vector3(ls.x, 0, 0), y = lr * new Vector3(0, ls.y, 0), z = lr * new Vector3(0, 0, ls.z), s = ls;
            Quaternion r = lr;
            if (parentT != null)
            {
                var P = parentT; P.World();
                p = P.wpos + P.Lin(p); x = P.Lin(x); y = P.Lin(y); z = P.Lin(z); r = P.wrot * r; s = Vector3.Scale(P.wls, s);
            }
            wpos = p; wx = x; wy = y; wz = z; wrot = r; wls = s; dirty = false; stamp = ++clock;
        }
        Vector3 Lin(Vector3 v) => wx * v.x + wy * v.y + wz * v.z;

        public Vector3 position { get { World(); return wpos; } set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        public Quaternion rotation
        {
            get { World(); return wrot; }
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale { get { World(); return wls; } }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.rotation = rotation; this.position = position; }

        public Vector3 TransformPoint(Vector3 p) { World(); return wpos + Lin(p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (p - lp), ls);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        static Quaternion Norm(Quaternion q)
        {
            float m = System.MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m > 1e-12f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : Quaternion.identity;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);
        void Turn(Quaternion q, Space s) { if (s == Space.Self) localRotation = lr * q; else rotation = q * rotation; }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (!p) p = null;
            if (p != null && p.IsChildOf(this) || ReferenceEquals(p, parentT)) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            Changed();
            if (worldPositionStays) { rotation = wr; position = wp; localScale = p == null ? ws : Div(ws, p.lossyScale); }
            Engine.Refresh(gameObject);
        }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (ReferenceEquals(t, p)) return true; return false; }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) { t = t.children.Find(c => c.name == part); if (t == null) return null; }
            return t;
        }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public void SetSiblingIndex(int i)
        {
            // Root transforms keep their order here, whereas in Unity a root's sibling index
            // reorders it among the scene's root objects.
            if (parentT == null) return;
            var l = parentT.children; l.Remove(this); l.Insert(System.Math.Clamp(i, 0, l.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    public enum Space { World = 0, Self = 1 }
}
