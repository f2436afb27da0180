// Stand-in for UnityEngine.EventSystems: EventSystem selection, event data, handler interfaces and ExecuteEvents dispatch.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.UI;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public partial class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public partial class BaseEventData
    {
        readonly EventSystem es;
        public BaseEventData(EventSystem eventSystem) => es = eventSystem;
        public GameObject selectedObject { get => es.currentSelectedGameObject; set => es.SetSelectedGameObject(value, this); }
    }

    public partial class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public partial class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only Left exists here; Unity's InputButton also has Right and Middle.
        /// </summary>
        public enum InputButton { Left }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public bool eligibleForClick { get; set; }
    }

    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> all = new List<EventSystem>();
        GameObject selected;
        bool guard;
        /// <summary>
        /// Each EventSystem joins the static list when it is constructed and stays there; current
        /// drops entries that compare equal to null and returns the first, in creation order, that
        /// is active and enabled. Unity instead adds the system in OnEnable, removes it in
        /// OnDisable and returns the first one in its list.
        /// </summary>
        public EventSystem() => all.Add(this);
        public static EventSystem current { get { all.RemoveAll(e => e == null); return all.Find(e => e.isActiveAndEnabled); } }
        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (guard) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            if (selected == this.selected) return;
            guard = true;
            ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
            this.selected = selected;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            guard = false;
        }

        /// <summary>
        /// Only an enabled InputSystemUIInputModule on the same GameObject is used; Unity's
        /// EventSystem chooses among any BaseInputModule components on it.
        /// </summary>
        InputSystemUIInputModule Module { get { var m = GetComponent<InputSystemUIInputModule>(); return m != null && m.isActiveAndEnabled ? m : null; } }
        public bool IsPointerOverGameObject() => Module?.over != null;
        internal bool Click(Vector2 position, GameObject widget) => Module != null && Module.Click(position, widget);

        void Update() { if (current == this) Module?.Process(); }
    }

    public static partial class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag((PointerEventData)e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, e) => h.OnMove((AxisEventData)e);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, e) => h.OnSubmit(e);

        static List<T> Handlers<T>(GameObject go)
        {
            var l = new List<T>();
            if (go != null)
                foreach (var c in go.GetComponents<Component>())
                    if (c is T t && (!(c is Behaviour b) || b.isActiveAndEnabled)) l.Add(t);
            return l;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var hs = Handlers<T>(target);
            foreach (var h in hs)
                try { functor(h, eventData); } catch (Exception e) { Debug.LogException(e); }
            return hs.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }
    }
}
