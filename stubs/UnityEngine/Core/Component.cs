// Stand-in for Unity's Component, Behaviour and MonoBehaviour: owner object, lookups, enabled state, coroutines.
using System;
using System.Collections;
using UnityEngine.Headless;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal bool awoken, onEnabled, started, gone;
        internal Action[] msg;
        internal virtual bool On => true;
        public GameObject gameObject { get; internal set; }
        /// <summary>
        /// A component with no owner gives a null transform here, where Unity throws for a
        /// destroyed component.
        /// </summary>
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject is null ? base.name : gameObject.name; set { if (gameObject is null) base.name = value; else gameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        bool _enabled = true;
        internal override bool On => _enabled;
        public bool enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; Engine.Refresh(this); } }
        public bool isActiveAndEnabled => _enabled && gameObject && gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }
}
