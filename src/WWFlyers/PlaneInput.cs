/*
 * Each frame this turns keyboard axes, a reshaped gamepad stick and accumulated mouse motion into
 * one clamped Stick, plus rudder, throttle and button states that other components read through
 * the getters. OnEnable creates the three input actions that Update reads, and OnDisable disposes
 * them. The mouse drives a virtual stick that builds up with motion and drifts back to centre when
 * idle. It is ignored while the pad stick is deflected. Throttle is relative by default, but
 * trigger pressure switches it to an absolute target until a keyboard throttle key is held. While
 * the UI blocks input, every output is reset to neutral.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace WWFlyers
{
    /// <summary>Reads the shared Controls map (rebindable, gamepad + keyboard),
    /// the gamepad stick and the mouse aim into stick, rudder and throttle values.</summary>
    public class PlaneInput : MonoBehaviour
    {
        public const float AverageThrottle = 0.55f;
        public const float SlowestThrottle = 0.08f;

        public static bool InvertPitch
        {
            // Stored as a 0/1 int. The setter saves at once, so the choice survives a restart.
            get => PlayerPrefs.GetInt("ww_invert_pitch", 0) == 1;
            set
            {
                PlayerPrefs.SetInt("ww_invert_pitch", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Static, so it holds the text from whichever instance updated last.
        /// </summary>
        public static string ThrottleDebug = "";

        public Vector2 Stick { get; private set; }   // -1..1 (x right, y up)
        public float Yaw { get; private set; }   // -1..1 (rudder)
        public float ThrottleDelta { get; private set; }   // -1..1

        /// <summary>SET TARGET: absolute throttle fraction (0..1) from the triggers,
        /// centred on <see cref="AverageThrottle"/>. Null unless the trigger mode is engaged.</summary>
        public float? ThrottleTarget { get; private set; }
        public bool Fire { get; private set; }
        public bool Bomb { get; private set; }
        public bool CameraToggle { get; private set; }

        public float mouseSensitivity = 0.0025f;   // rad per pixel
        public float mouseRecentre = 0.6f;         // stick return speed when idle
        public bool UseMouseAim = true;

        bool triggerMode;
        InputAction pad;
        InputAction throttle;
        InputAction look;
        Vector2 mouseStick;
        Vector2 padSmooth;

        void OnEnable()
        {
            pad = new InputAction("Pad", InputActionType.Value, "<Gamepad>/leftStick");
            pad.AddBinding("<Joystick>/stick");
            throttle = new InputAction("Throttle", InputActionType.Value, "<Gamepad>/rightStick/y");
            look = new InputAction("Look", InputActionType.Value, "<Mouse>/delta");
            foreach (var action in new[] { pad, throttle, look }) action.Enable();
        }

        void OnDisable()
        {
            foreach (var action in new[] { pad, throttle, look }) action?.Dispose();   // OnEnable makes new ones
        }

        /// <summary>Applies the pad sensitivity: a response curve and smoothing below 1,
        /// plain scaling above it.</summary>
        Vector2 ShapePad(Vector2 raw, float dt)
        {
            float sens = PadInput.Sensitivity;
            // At a sensitivity of 1 the raw value passes straight through. padSmooth is synced so
            // smoothing resumes from the current value.
            if (Mathf.Abs(sens - 1f) < 0.001f) { padSmooth = raw; return raw; }
            float mag = raw.magnitude;
            // k maps sensitivity from SensMin..1 onto 0..1. The curve exponent runs from 1.9 at
            // k=0 down to 1 at k=1, so at k=0 a half deflection gives 0.5^1.9 ≈ 0.27 before the
            // sens factor. Above 1 the stick is only scaled, and may exceed 1 until Update clamps
            // it.
            float k = Mathf.InverseLerp(PadInput.SensMin, 1f, Mathf.Min(sens, 1f));
            Vector2 shaped = mag > 0.0001f
                ? raw / mag * Mathf.Pow(Mathf.Min(mag, 1f), sens < 1f ? Mathf.Lerp(1.9f, 1f, k) : 1f) * sens
                : Vector2.zero;
            float rate = sens < 1f ? Mathf.Lerp(3.5f, 40f, k) : 1000f;
            // This is a frame-rate-independent exponential blend. At rate 3.5 and dt 1/60 about
            // 5.7% of the gap closes per frame, while 1000 is effectively instant.
            padSmooth = Vector2.Lerp(padSmooth, shaped, 1f - Mathf.Exp(-rate * dt));
            return padSmooth;
        }

        void Update()
        {
            if (GameUI.UiBlocking)
            {
                Stick = Vector2.zero; Yaw = 0; ThrottleDelta = 0; ThrottleTarget = null;
                Fire = false; Bomb = false; CameraToggle = false;
                return;
            }

            var keys = Controls.Axis(Act.TurnLeft, Act.TurnRight);
            var vert = Controls.Axis(Act.Dive, Act.Climb);

            var mouse = look.ReadValue<Vector2>();
            var padStick = pad.ReadValue<Vector2>();
            // Measured on the raw stick, before shaping. It needs about 0.14 deflection to count
            // as live, and that decides whether mouse aim is ignored.
            bool padLive = padStick.sqrMagnitude > 0.02f;
            padStick = ShapePad(padStick, Time.unscaledDeltaTime);
            padStick.y = -padStick.y;

            if (UseMouseAim && Cursor.lockState == CursorLockMode.Locked)
            {
                // The virtual stick is clamped to the unit circle. At 0.0025 per pixel, 400 pixels
                // of motion reaches full deflection.
                mouseStick += new Vector2(mouse.x, -mouse.y) * mouseSensitivity;
                if (mouseStick.sqrMagnitude > 1f) mouseStick.Normalize();
                // Recentring happens only while the mouse is nearly still. At 0.6 per second, full
                // deflection returns to centre in about 1.7 s of scaled time.
                if (mouse.sqrMagnitude < 0.01f)
                    mouseStick = Vector2.MoveTowards(mouseStick, Vector2.zero,
                        mouseRecentre * Time.deltaTime);
                Stick = Vector2.ClampMagnitude(new Vector2(keys, vert) + padStick +
                    (padLive ? Vector2.zero : mouseStick), 1f);
            }
            else
            {
                Stick = Vector2.ClampMagnitude(new Vector2(keys, vert) + padStick, 1f);
            }

            if (InvertPitch) Stick = new Vector2(Stick.x, -Stick.y);
            Yaw = Controls.Axis(Act.RudderLeft, Act.RudderRight);
            ThrottleDelta = Mathf.Clamp(
                Controls.Axis(Act.ThrottleDown, Act.ThrottleUp) + throttle.ReadValue<float>(), -1f, 1f);

            // Analog triggers switch to set-target throttle; a keyboard throttle key
            // switches back to relative throttle.
            float rt = Controls.TriggerAnalog(Act.ThrottleUp);
            float lt = Controls.TriggerAnalog(Act.ThrottleDown);
            // A held keyboard throttle key wins over the triggers in the same frame. Once entered,
            // trigger mode persists after the triggers are released.
            if (Controls.HeldKeyboard(Act.ThrottleUp) || Controls.HeldKeyboard(Act.ThrottleDown))
                triggerMode = false;
            else if (rt > 0.05f || lt > 0.05f)
                triggerMode = true;

            if (triggerMode && PadInput.Present)
            {
                // For example, rt 0.5 with lt 0 gives a target of 0.775, full lt gives 0.08, and
                // no trigger pressure gives 0.55. The relative delta is zeroed, so right-stick
                // throttle is ignored in this mode.
                float t = Mathf.Clamp(rt - lt, -1f, 1f);
                ThrottleTarget = t >= 0f
                    ? Mathf.Lerp(AverageThrottle, 1f, t)
                    : Mathf.Lerp(AverageThrottle, SlowestThrottle, -t);
                ThrottleDelta = 0f;
            }
            else ThrottleTarget = null;

            ThrottleDebug = "pad " + (PadInput.Present ? "yes" : "NO")
                + "  rt " + rt.ToString("0.00")
                + "  lt " + lt.ToString("0.00")
                + "  trigMode " + triggerMode
                + "  delta " + ThrottleDelta.ToString("0.00")
                + "  target " + (ThrottleTarget.HasValue ? ThrottleTarget.Value.ToString("0.00") : "-")
                + "  blocked " + GameUI.UiBlocking
                + "  listening " + PadInput.Listening
                + "\n" + PadInput.Describe();

            Fire = Controls.Held(Act.PlaneFire);
            // Bomb and CameraToggle use Pressed, so they are true only on the frame of the press.
            Bomb = Controls.Pressed(Act.Bomb);
            CameraToggle = Controls.Pressed(Act.Camera);
        }
    }
}
