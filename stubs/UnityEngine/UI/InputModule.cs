// Stand-in for the Input System's InputSystemUIInputModule: mouse raycasts on canvases, hover/press/click/drag, keyboard/pad navigation and submit.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.InputSystem.UI
{
    public partial class InputSystemUIInputModule : UIBehaviour
    {
        readonly List<GameObject> hovered = new List<GameObject>();
        PointerEventData data;
        Vector2 lastPos;
        MoveDirection lastMove = MoveDirection.None;
        float nextMove;
        EventSystem Es => GetComponent<EventSystem>();
        PointerEventData Data => data ??= new PointerEventData(Es);
        internal GameObject over => data?.pointerEnter;

        internal void Process()
        {
            var es = Es;
            if (es == null) return;
            var field = es.currentSelectedGameObject != null ? es.currentSelectedGameObject.GetComponent<TMPro.TMP_InputField>() : null;
            bool used = field != null && field.isFocused && field.isActiveAndEnabled;
            if (used) field.Pump();
            if (!used && es.sendNavigationEvents) Navigate(es);
            var m = Mouse.current;
            var pos = Cursor.lockState == CursorLockMode.Locked ? new Vector2(-1f, -1f) : m.position.ReadValue();
            var d = Data;
            bool moved = pos != lastPos;
            d.position = lastPos = pos;
            Hover(Raycast(pos));
            // Only the left button is read here. Unlike Unity's module, which handles the right,
            // middle and scroll inputs, the right and middle buttons and the scroll wheel send
            // nothing.
            if (m.leftButton.wasPressedThisFrame) Down(es, d.pointerEnter);
            // Drag events go straight to dragHandler with no drag threshold. Unity's module sends
            // initializePotentialDrag, beginDrag, endDrag and drop events, but none are sent here.
            if (moved && d.pointerDrag != null) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
            if (m.leftButton.wasReleasedThisFrame) Up(d.pointerEnter);
        }

        // A whole click at one position at once (Person.Click): true if it landed on the widget and the widget is interactable.
        internal bool Click(Vector2 pos, GameObject widget)
        {
            var d = Data;
            d.position = lastPos = pos;
            var target = Raycast(pos);
            Hover(target);
            Down(Es, target);
            Up(target);
            var s = widget.GetComponent<Selectable>();
            return target != null && target.transform.IsChildOf(widget.transform) && (s == null || s.IsInteractable());
        }

        static float Btn(Controls.ButtonControl b) => b.isPressed ? 1f : 0f;
        /// <summary>
        /// Reads the arrow keys, WASD and every gamepad and joystick directly, not the module's
        /// bound navigate and submit actions. Unlike Unity, no cancel event is ever sent.
        /// </summary>
        void Navigate(EventSystem es)
        {
            var kb = Keyboard.current;
            var mv = new Vector2(Btn(kb.rightArrowKey) + Btn(kb.dKey) - Btn(kb.leftArrowKey) - Btn(kb.aKey),
                                 Btn(kb.upArrowKey) + Btn(kb.wKey) - Btn(kb.downArrowKey) - Btn(kb.sKey));
            bool submit = kb.enterKey.wasPressedThisFrame;
            foreach (var dev in InputSystem.list)
            {
                if (dev is Gamepad g) { mv += g.leftStick.ReadValue() + g.dpad.ReadValue(); submit |= g.buttonSouth.wasPressedThisFrame; }
                if (dev is Joystick j) { mv += j.stick.ReadValue(); submit |= j.trigger.wasPressedThisFrame; }
            }
            var dir = mv.magnitude < 0.6f ? MoveDirection.None : Mathf.Abs(mv.x) > Mathf.Abs(mv.y)
                ? (mv.x > 0 ? MoveDirection.Right : MoveDirection.Left) : (mv.y > 0 ? MoveDirection.Up : MoveDirection.Down);
            var sel = es.currentSelectedGameObject;
            if (dir != MoveDirection.None && (dir != lastMove || Time.unscaledTime >= nextMove))
            {
                nextMove = Time.unscaledTime + (dir != lastMove ? 0.5f : 0.1f);
                if (sel != null) ExecuteEvents.Execute(sel, new AxisEventData(es) { moveVector = mv, moveDir = dir }, ExecuteEvents.moveHandler);
            }
            lastMove = dir;
            if (submit && sel != null) ExecuteEvents.Execute(sel, new BaseEventData(es), ExecuteEvents.submitHandler);
        }

        void Down(EventSystem es, GameObject target)
        {
            var d = Data;
            d.button = PointerEventData.InputButton.Left;
            d.eligibleForClick = true;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, d);
            d.pointerPress = ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
        }

        void Up(GameObject target)
        {
            var d = Data;
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (d.pointerPress != null && d.pointerPress == click && d.eligibleForClick) ExecuteEvents.Execute(click, d, ExecuteEvents.pointerClickHandler);
            d.pointerPress = d.pointerDrag = null;
            d.eligibleForClick = false;
        }

        // Exit from the old chain up to the common parent, enter the new chain (as BaseInputModule.HandlePointerExitAndEnter).
        void Hover(GameObject target)
        {
            var d = Data;
            if (target == null || d.pointerEnter == null)
            {
                foreach (var h in hovered.ToArray()) ExecuteEvents.Execute(h, d, ExecuteEvents.pointerExitHandler);
                hovered.Clear();
                if (target == null) { d.pointerEnter = null; return; }
            }
            if (d.pointerEnter == target) return;
            Transform common = null;
            for (var t = target.transform; t != null && common == null; t = t.parent)
                if (d.pointerEnter != null && d.pointerEnter.transform.IsChildOf(t)) common = t;
            if (d.pointerEnter != null)
                for (var t = d.pointerEnter.transform; t != null && t != common; t = t.parent)
                { ExecuteEvents.Execute(t.gameObject, d, ExecuteEvents.pointerExitHandler); hovered.Remove(t.gameObject); }
            d.pointerEnter = target;
            for (var t = target.transform; t != null && t != common; t = t.parent)
            { ExecuteEvents.Execute(t.gameObject, d, ExecuteEvents.pointerEnterHandler); hovered.Add(t.gameObject); }
        }

        // Topmost raycast-target graphic under the point: highest sorting order, then last in hierarchy (draw) order.
        static GameObject Raycast(Vector2 pos)
        {
            if (pos.x < 0 || pos.y < 0) return null;
            GameObject best = null; int order = int.MinValue;
            Canvas.all.RemoveAll(c => c == null);
            foreach (var c in Canvas.all)
            {
                // Hits come only from this walk over root canvases, not from
                // EventSystem.RaycastAll as in Unity, so physics raycasters and sprite alpha play
                // no part.
                if (!c.isActiveAndEnabled || !c.isRootCanvas || c.sortingOrder < order || !(c.transform is RectTransform rt)) continue;
                var gr = c.GetComponent<GraphicRaycaster>();
                if (gr == null || !gr.enabled || !rt.Layout(out var r, out var o, out var s)) continue;
                GameObject hit = null;
                Walk(rt, pos, r, o, s, true, ref hit);
                if (hit != null) { best = hit; order = c.sortingOrder; }
            }
            return best;
        }

        // Depth-first in draw order, laying rects out on the way down; RectMask2D clips, CanvasGroup.blocksRaycasts=false lets through.
        static void Walk(RectTransform t, Vector2 pos, Rect r, Vector2 o, Vector2 s, bool open, ref GameObject hit)
        {
            if (!t.gameObject.activeSelf) return;
            // The point test ignores rotation, unlike GraphicRaycaster, which tests the point
            // against the full transform.
            bool inside = new Rect(o + s * r.position, s * r.size).Contains(pos), graphic = false;
            foreach (var c in t.GetComponents<Behaviour>())
            {
                if (!c.enabled) { if (c is Canvas) return; continue; }
                if (c is CanvasGroup g && !g.blocksRaycasts || c is RectMask2D && !inside) open = false;
                graphic |= c is Graphic gr && gr.raycastTarget;
            }
            if (open && inside && graphic) hit = t.gameObject;
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i) is RectTransform ch)
                {
                    ch.Place(r, o, s, out var cr, out var co, out var cs);
                    Walk(ch, pos, cr, co, cs, open, ref hit);
                }
        }
    }
}
