using UnityEngine;

namespace WWFlyers
{
    /// The player's hands on a plane: hands PlaneInput to the flight, the guns and the bombs,
    /// holds P to bail out and switches the chase camera's view. Swapped for a BotPilot at will.
    public class HumanPilot : MonoBehaviour
    {
        /// <summary>
        /// Held time only counts while the bind is held and no UI blocks it; see the reset below.
        /// </summary>
        public const float BailHold = 0.6f;   // seconds "Bail out (hold)" must be held

        PlaneInput input;
        PlaneController pc;
        PlaneGuns guns;
        BombBay bay;
        Damageable dmg;
        float held;

        void Start()
        {
            pc = GetComponent<PlaneController>();
            guns = GetComponent<PlaneGuns>();
            bay = GetComponent<BombBay>();
            dmg = GetComponent<Damageable>();
            // the mouse flies, fires and bombs only while locked, as it does for the cannon and on foot
            if (!FootAuto.On && !GameUI.PauseOpen) { Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false; }
        }

        void Update()
        {
            if (input == null) input = GetComponent<PlaneInput>();
            // A dead plane takes no more input, and the last stick and throttle stay as they were.
            if (input == null || pc == null || (dmg != null && dmg.Dead)) return;
            pc.stick = input.Stick;
            pc.yawInput = input.Yaw;
            if (input.ThrottleTarget.HasValue)
            {
                pc.throttleDelta = 0f;
                // An absolute target slews the throttle at 0.5 per second, so idle to full takes 2
                // s. The delta is zeroed so the two don't stack.
                pc.throttle = Mathf.MoveTowards(pc.throttle, input.ThrottleTarget.Value, 0.5f * Time.deltaTime);
            }
            else pc.throttleDelta = input.ThrottleDelta;
            if (guns != null) guns.firing = input.Fire;
            if (input.Bomb && bay != null) bay.Drop();
            if (input.CameraToggle && Camera.main != null)
            {
                var chase = Camera.main.GetComponent<ChaseCamera>();
                if (chase != null) chase.cockpit = !chase.cockpit;
            }

            // Held long enough: once per hold, whether or not the match lets us go.
            held = Controls.Held(Act.BailOut) && !GameUI.UiBlocking ? held + Time.deltaTime : 0f;
            if (held >= BailHold)
            {
                // MinValue keeps the sum far below BailHold until release resets it to 0, so one
                // hold asks once.
                held = float.MinValue;
                var mm = MatchManager.I;
                if (mm != null && mm.Local != null) mm.BailOut(mm.Local);
            }
        }

        void OnDestroy()
        {
            // Going away while the trigger is down would otherwise leave the guns firing.
            if (guns != null) guns.firing = false;
        }
    }
}
