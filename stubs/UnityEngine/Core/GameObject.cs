// Stand-in for Unity's GameObject: components, activation, hierarchy lookups, Find and CreatePrimitive.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        Transform tr;
        public Transform transform => tr;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted, unlike Unity, which throws for a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy
        {
            get { for (var t = tr; t != null; t = t.parentT) if (!t.gameObject.activeSelfField || t.gameObject.destroyed) return false; return true; }
        }
        public Scene scene => new Scene(!destroyed);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform), true) { }
        public GameObject(string name, params Type[] components) : this(name, Array.Find(components, typeof(Transform).IsAssignableFrom) ?? typeof(Transform), true)
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, Type transformType, bool active)
        {
            this.name = name; activeSelfField = active; all.Add(this);
            tr = (Transform)Activator.CreateInstance(transformType, true);
            Attach(tr);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this; components.Add(c);
            Engine.Register(c); Engine.Refresh(c);
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value; Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is Transform nt) return tr.GetType() == type ? tr : ReplaceTransform(nt);
            // DisallowMultipleComponent is not checked, so a second copy of such a component is
            // added anyway, whereas Unity refuses it.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            Attach(c);
            return c;
        }

        Transform ReplaceTransform(Transform n)
        {
            var old = tr;
            n.gameObject = this; n.localPosition = old.localPosition; n.localRotation = old.localRotation; n.localScale = old.localScale;
            n.parentT = old.parentT;
            if (n.parentT != null) n.parentT.children[n.parentT.children.IndexOf(old)] = n;
            n.children.AddRange(old.children);
            foreach (var ch in old.children) { ch.parentT = n; ch.Changed(); }
            old.children.Clear(); old.parentT = null;
            components[components.IndexOf(old)] = n;
            old.destroyed = true; tr = n;
            Engine.Register(n); Engine.Refresh(n);
            return n;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in components) if (c is T t) l.Add(t); return l.ToArray(); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(this, includeInactive, l, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(this, includeInactive, l, false); return l.ToArray(); }
        static bool Collect<T>(GameObject g, bool inactive, List<T> into, bool first)
        {
            if (!inactive && !g.activeSelfField) return false;
            foreach (var c in g.components) if (c is T t) { into.Add(t); if (first) return true; }
            foreach (var ch in g.tr.children) if (Collect(ch.gameObject, inactive, into, first) && first) return true;
            return false;
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = tr; t != null; t = t.parentT)
                if (includeInactive || t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public static GameObject Find(string name)
        {
            // Names are compared whole, so a path containing '/' is not walked down the hierarchy
            // as Unity does.
            foreach (var g in all) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }
}
