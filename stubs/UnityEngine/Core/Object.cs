// Stand-in for Unity's Object: identity, "fake null" after destroy, deferred destroy, Instantiate (tree copy) and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Headless;

namespace UnityEngine
{
    public partial class Object
    {
        static int lastId;
        int id = ++lastId;
        internal bool destroyed;
        string _name = "";
        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (obj) Engine.DestroyLater(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj) Engine.Kill(obj); }
        /// <summary>
        /// Does nothing in this stub, whereas Unity moves the root object into its
        /// DontDestroyOnLoad scene so that a scene load leaves it alive.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object { foreach (var o in Live<T>()) return o; return null; }
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T[] FindObjectsOfType<T>() where T : Object => new List<T>(Live<T>()).ToArray();
        static IEnumerable<T> Live<T>() where T : Object
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (var c in go.components) if (c is T t && !c.destroyed) yield return t;
            }
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Clone(original, go => go.transform.SetParent(parent, worldPositionStays));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Clone(original, go => { go.transform.SetParent(parent, false); go.transform.SetPositionAndRotation(position, rotation); });

        static Object Clone(Object original, Action<GameObject> place)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // A shallow field copy: arrays, lists and other reference fields stay shared with
                // the original, whereas Unity copies serialized fields into new instances.
                var copy = (Object)original.MemberwiseClone();
                copy.id = ++lastId; copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<Component>();
            var root = Build(src, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var c in pairs) CopyFields(c, (Component)map[c], map);
            place(root);
            root.activeSelfField = src.activeSelf;
            Engine.Refresh(root);
            return map[original];
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map, List<Component> pairs)
        {
            var go = new GameObject(src.name, src.transform.GetType(), false) { layer = src.layer };
            map[src] = go; map[src.transform] = go.transform; pairs.Add(src.transform);
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed)
                {
                    var n = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(n); map[c] = n; pairs.Add(c);
                }
            foreach (var ch in src.transform.children)
                if (!ch.destroyed)
                {
                    var cg = Build(ch.gameObject, map, pairs);
                    cg.transform.SetParent(go.transform, false);
                    cg.activeSelfField = ch.gameObject.activeSelf;
                }
            return go;
        }

        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Object).Assembly;
                if (t == typeof(Transform))
                {
                    var a = (Transform)from; var b = (Transform)to;
                    b.localPosition = a.localPosition; b.localRotation = a.localRotation; b.localScale = a.localScale;
                    continue;
                }
                foreach (var f in t.GetFields(All))
                {
                    if (!stub && (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        || typeof(Delegate).IsAssignableFrom(f.FieldType)
                        || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() != typeof(List<>))) continue;
                    // Apart from Object references, arrays and List<>, which Remap rebuilds,
                    // values are assigned as they are. A field holding a [Serializable] class
                    // instance is therefore shared by the original and the clone, whereas Unity
                    // gives the clone its own copy.
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (v is Array a && a.Rank == 1)
            {
                var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Remap(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) n.Add(Remap(e, map));
                return n;
            }
            return v;
        }
    }

    /// <summary>
    /// Only two of Unity's flags are defined here.
    /// </summary>
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }
}
