// The person at the keyboard, for tests and drivers: input queued like hardware (applied at the next frame), widgets found by label and clicked through the event path.
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using IS = UnityEngine.InputSystem.InputSystem;

namespace UnityEngine.Headless
{
    public static class Person
    {
        public static void Press(Key key) => IS.Queue(() => Keyboard.current[key].v = 1f);
        public static void Release(Key key) => IS.Queue(() => Keyboard.current[key].v = 0f);
        public static void Type(string text) => IS.Queue(() => { foreach (var c in text) Keyboard.current.Text(c); });
        public static void PressMouse(int button) => IS.Queue(() => Mouse.current.buttons[button].v = 1f);
        public static void ReleaseMouse(int button) => IS.Queue(() => Mouse.current.buttons[button].v = 0f);
        public static void Scroll(float y) => IS.Queue(() => Mouse.current.scroll.y.v += y);
        public static void MoveMouse(Vector2 screenPos) => IS.Queue(() =>
        {
            var m = Mouse.current;
            m.delta.Set(m.delta.ReadValue() + screenPos - m.position.ReadValue());
            m.position.Set(screenPos);
        });

        // Pad controls: buttons, triggers and axes by value, sticks and d-pads by vector.
        public static void Press(ButtonControl button) => Set(button, 1f);
        public static void Release(ButtonControl button) => Set(button, 0f);
        public static void Set(AxisControl axis, float value) => IS.Queue(() => axis.v = value);
        public static void Move(Vector2Control stick, Vector2 value) => IS.Queue(() => stick.Set(value));
        public static Gamepad AddGamepad() => IS.Add(new Gamepad(), "Gamepad", "Gamepad");
        public static Joystick AddJoystick() => IS.Add(new Joystick(), "Joystick", "Joystick");

        // Between tests: queued input dropped, every control released, pads removed, cursor free.
        public static void Reset() { IS.Reset(); Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }

        // Enter pressed at the next frame and released the frame after: submit on the selected object (or the focused text field).
        public static void Submit()
        {
            Press(Key.Enter);
            IS.Queue(() => Keyboard.current[Key.Enter].v = 0f, true);
        }

        // Active widget (Selectable) whose TMP label (whole text or one line, tags stripped) or object name matches, exact case first; else such a label or object.
        public static GameObject Find(string labelOrName)
        {
            foreach (bool exact in new[] { true, false })
            {
                var cmp = exact ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase;
                Selectable.all.RemoveAll(s => s == null);
                foreach (var s in Selectable.all)
                {
                    if (!s.gameObject.activeInHierarchy) continue;
                    if (string.Equals(s.gameObject.name, labelOrName, cmp)) return s.gameObject;
                    foreach (var t in s.GetComponentsInChildren<TMPro.TMP_Text>())
                        if (Says(t, labelOrName, cmp)) return s.gameObject;
                }
                TMPro.TMP_Text.all.RemoveAll(t => t == null);
                foreach (var t in TMPro.TMP_Text.all)
                    if (t.gameObject.activeInHierarchy && Says(t, labelOrName, cmp)) return t.gameObject;
            }
            return GameObject.Find(labelOrName);
        }

        static bool Says(TMPro.TMP_Text t, string label, System.StringComparison cmp)
        {
            var plain = TextEstimate.Plain(t.text);
            if (string.Equals(plain.Trim(), label, cmp)) return true;
            foreach (var line in plain.Split('\n')) if (string.Equals(line.Trim(), label, cmp)) return true;
            return false;
        }

        // Moves the pointer onto the widget and clicks there at once; true if the click landed on it and it is interactable.
        public static bool Click(string labelOrName)
        {
            var go = Find(labelOrName);
            var es = EventSystem.current;
            if (go == null || es == null || !(go.transform is RectTransform rt)) return false;
            var pos = rt.ScreenRect().center;
            Mouse.current.position.Set(pos);
            return es.Click(pos, go);
        }
    }
}
