/*
 * Wraps Unity Input System access for gamepads and generic joysticks, reading from Gamepad.current
 * first and then Joystick.current. A global any-button listener, registered before the first scene
 * loads, records the last pad control pressed, for rebinding. Axis rebinding is a two-step
 * sequence: BeginAxisCapture snapshots the resting values of trigger-like axes, then repeated
 * CaptureAxis calls report the first one moved more than 0.6 away. Sensitivity is loaded lazily
 * from PlayerPrefs and clamped to SensMin..SensMax.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace WWFlyers
{
    // Controller support: native Gamepad first, falling back to any Joystick.
    public static class PadInput
    {
        public static bool Listening;
        static System.IDisposable anyPress;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Init()
        {
            // Disposes the previous subscription first, so a second Init call does not leave two
            // listeners recording presses.
            anyPress?.Dispose();
            anyPress = InputSystem.onAnyButtonPress.Call(c =>
            {
                // Presses from keyboards, mice and other non-pad devices are ignored.
                if (!(c.device is Gamepad) && !(c.device is Joystick)) return;
                LastPressed = c.device.layout + " / "
                            + c.name + " (" + c.path + ")";
                // Keeps the control path relative to its device, so device "/pad" with control
                // "/pad/buttonSouth" gives "buttonSouth". It falls back to the control name
                // otherwise.
                LastName = c.path.StartsWith(c.device.path + "/")
                         ? c.path.Substring(c.device.path.Length + 1) : c.name;
                // Callers can compare this with the current frame count to tell a fresh press from
                // a stale one.
                LastFrame = Time.frameCount;
            });
        }

        public static bool Present => Gamepad.current != null || Joystick.current != null;

        // Rebind capture: the last pad control pressed.
        public static string LastPressed = "";   // what the pad just pressed: layout / control / path
        public static string LastName = "";      // just the control name, e.g. "rightButton"
        public static int LastFrame = -1;
        public const float SensMin = 0.2f, SensMax = 1.5f;
        /// <summary>
        /// A negative value means not yet loaded from PlayerPrefs.
        /// </summary>
        static float sens = -1f;
        public static float Sensitivity
        {
            // The first read loads the stored value, defaulting to 1, and clamps it. A stored 3
            // reads back as 1.5.
            get { if (sens < 0f) sens = Mathf.Clamp(PlayerPrefs.GetFloat("ww_pad_sens", 1f), SensMin, SensMax); return sens; }
            // Every assignment writes PlayerPrefs and saves straight away.
            set { sens = Mathf.Clamp(value, SensMin, SensMax); PlayerPrefs.SetFloat("ww_pad_sens", sens); PlayerPrefs.Save(); }
        }

        /// <summary>
        /// Accepts non-noisy analog axes that are not buttons and whose lowercased path avoids
        /// "stick", "hat" and "dpad". That leaves triggers and loose joystick axes.
        /// </summary>
        static bool IsTriggerLikeAxis(InputControl c)
        {
            if (!(c is AxisControl) || c is ButtonControl || c.noisy) return false;
            string path = c.path.ToLowerInvariant();
            return !path.Contains("stick") && !path.Contains("hat") && !path.Contains("dpad");
        }

        static readonly System.Collections.Generic.Dictionary<string, float> axisBase
            = new System.Collections.Generic.Dictionary<string, float>();

        /// <summary>
        /// Must run before CaptureAxis. Controls that appear later have no baseline, so CaptureAxis
        /// skips them.
        /// </summary>
        public static void BeginAxisCapture()
        {
            axisBase.Clear();
            foreach (var dev in InputSystem.devices)
            {
                if (!(dev is Gamepad) && !(dev is Joystick)) continue;
                var controls = dev.allControls;
                for (int i = 0; i < controls.Count; i++)
                {
                    var c = controls[i];
                    if (!IsTriggerLikeAxis(c)) continue;
                    axisBase[c.path] = ((AxisControl)c).ReadValue();
                }
            }
        }

        /// <summary>
        /// Returns "ax:&lt;relative path&gt;:&lt;+|-&gt;:&lt;baseline&gt;" for the first
        /// trigger-like axis more than 0.6 from its baseline, or null. For example, a trigger
        /// resting at 0 and pulled to 0.9 gives "ax:leftTrigger:+:0". The baseline uses the
        /// invariant culture, so the decimal point is always '.'.
        /// </summary>
        public static string CaptureAxis()
        {
            foreach (var dev in InputSystem.devices)
            {
                if (!(dev is Gamepad) && !(dev is Joystick)) continue;
                foreach (var control in dev.allControls)
                {
                    if (!IsTriggerLikeAxis(control)) continue;
                    if (!axisBase.TryGetValue(control.path, out float baseline)) continue;
                    float now = ((AxisControl)control).ReadValue();
                    float delta = now - baseline;
                    if (Mathf.Abs(delta) > 0.6f)
                        return "ax:" + control.path.Substring(dev.path.Length + 1)
                             + ":" + (delta > 0f ? "+" : "-")
                             + ":" + baseline.ToString("0.###",
                                 System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return null;
        }

        // Left stick, native Gamepad first, then any Joystick.
        public static Vector2 Stick()
        {
            var g = Gamepad.current; if (g != null) return g.leftStick.ReadValue();
            var j = Joystick.current; return j != null ? j.stick.ReadValue() : Vector2.zero;
        }

        public static Vector2 Dpad()
        {
            var g = Gamepad.current; if (g != null) return g.dpad.ReadValue();
            var j = Joystick.current;
            if (j == null) return Vector2.zero;
            // No dpad on a plain Joystick: read its POV hat.
            var h = j.TryGetChildControl<InputControl<Vector2>>("hat");
            return h != null ? h.ReadValue() : Vector2.zero;
        }

        /// <summary>
        /// Yields the named button from every connected pad that has one, not only the current
        /// device.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ButtonControl> CtlAll(string name)
        {
            foreach (var dev in InputSystem.devices)
            {
                if (!(dev is Gamepad) && !(dev is Joystick)) continue;
                var b = dev.TryGetChildControl<ButtonControl>(name);
                if (b != null) yield return b;
            }
        }

        // One live description of every pad device, for the Controls help label.
        public static string Describe()
        {
            // Lists each pad with its deflected axes (|v| > 0.3, excluding synthetic, noisy, stick
            // and dpad controls), showing at most the first six per device. A pad with nothing
            // deflected still adds its header and separator.
            var sb = new System.Text.StringBuilder();
            foreach (var dev in InputSystem.devices)
            {
                if (!(dev is Gamepad) && !(dev is Joystick)) continue;
                sb.Append(dev.layout).Append(" '").Append(dev.displayName).Append("': ");
                int shown = 0;
                foreach (var c in dev.allControls)
                {
                    if (!(c is AxisControl) || c.synthetic || c.noisy) continue;
                    if (c.path.Contains("/dpad/") || c.path.Contains("/stick/") || c.path.Contains("Stick/")) continue;
                    float v = ((AxisControl)c).ReadValue();
                    if (Mathf.Abs(v) <= 0.3f) continue;
                    if (shown++ < 6) sb.Append(c.name).Append('=').Append(v.ToString("0.0")).Append(' ');
                }
                sb.Append("| ");
            }
            // "no pad devices" appears only when no Gamepad or Joystick is connected.
            return sb.Length > 0 ? sb.ToString() : "no pad devices";
        }

        // Button by name on the native Gamepad first, then any Joystick.
        public static ButtonControl Ctl(string name)
        {
            // If the Gamepad lacks the named button, the Joystick is tried next. The result is
            // null when neither has it.
            var g = Gamepad.current;
            if (g != null) { var c = g.TryGetChildControl<ButtonControl>(name); if (c != null) return c; }
            var j = Joystick.current;
            return j != null ? j.TryGetChildControl<ButtonControl>(name) : null;
        }
    }
}
