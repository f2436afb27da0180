using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Arcade flight: the plane always has forward speed, so "stall" is just the
    /// nose falling when you're too slow. Works the same for the local pilot and
    /// bot planes; each drives it through <see cref="stick"/>, <see cref="throttleDelta"/>
    /// and <see cref="yawInput"/>, which refresh every frame.
    /// </summary>
    [RequireComponent(typeof(Damageable))]
    public class PlaneController : MonoBehaviour
    {
        [Header("Speed (m/s)")]
        public float minSpeed = 26f;     // speed at zero throttle
        public float maxSpeed = 60f;
        public float stallSpeed = 22f;   // below this the nose drops on its own
        public float accel = 11f;

        [Header("Rates (deg/s)")]
        public float pitchRate = 24f;
        public float rollRate = 62f;
        public float yawRate = 11f;
        public float bankTurnRate = 16f;
        public float autoLevelRate = 30f;

        public float simpleBankMax = 30f;

        public float simpleTurnRate = 38f;

        public float climbSlowdown = 10f;
        public float crashRadius = 2.2f;

        /// <summary>
        /// Velocity always points along the nose, so there is never any sideslip.
        /// </summary>
        public Vector3 Velocity => transform.forward * speed;

        public bool simpleTurn;

        public Vector2 stick;     // x: bank/roll, y: nose up (Simple: x commands the bank)
        public float yawInput;    // extra yaw, -1..1
        public float throttleDelta;
        [Header("Runtime")]
        public float throttle = 0.6f;
        public float speed = 40f;

        Damageable dmg;
        Owner owner;
        readonly RaycastHit[] hits = new RaycastHit[8];

        void Awake()
        {
            dmg = GetComponent<Damageable>();
            owner = GetComponent<Owner>();
            if (MatchRules.Mode == GameMode.Escort)
            {
                // escort planes escort - sluggish bombers stay formed up on them
                minSpeed = Mathf.Min(minSpeed, 13f);
                stallSpeed = Mathf.Min(stallSpeed, 8f);
            }
            // The starting speed comes from the throttle: with defaults, 26 + 0.6 × 34 = 46.4 m/s.
            speed = Mathf.Lerp(minSpeed, maxSpeed, throttle);
        }

        void Update()
        {
            if (dmg.Dead) return;
            float dt = Time.deltaTime;

            // Holding throttleDelta at ±1 sweeps the whole throttle range in 2 s.
            throttle = Mathf.Clamp01(throttle + throttleDelta * 0.5f * dt);
            float climb = transform.forward.y;   // positive when the nose is up
            // A vertical climb takes 10 m/s off the target speed. A dive adds up to 10, so speed
            // can exceed maxSpeed.
            float target = Mathf.Lerp(minSpeed, maxSpeed, throttle) - climb * climbSlowdown;
            speed = Mathf.MoveTowards(speed, target, accel * dt);

            // controls lose authority as speed falls toward the stall
            float authority = Mathf.InverseLerp(stallSpeed * 0.6f, stallSpeed + 8f, speed);

            // pitch (stick up = nose up)
            transform.Rotate(Vector3.right, -stick.y * pitchRate * authority * dt, Space.Self);

            if (simpleTurn)
            {
                // Below 0.25 the wings are tilted past about 75°, or the plane is inverted.
                if (transform.up.y < 0.25f)
                    AutoLevel(dt);   // inverted: right the wings first
                else
                {
                    // roll toward the bank the stick commands, at most rollRate
                    float bank = Mathf.Asin(Mathf.Clamp(-transform.right.y, -1f, 1f)) * Mathf.Rad2Deg;
                    // Example: full stick targets a 30° bank. Each frame rolls at most rollRate ×
                    // dt toward it.
                    float rollStep = Mathf.Clamp(stick.x * simpleBankMax - bank, -rollRate * dt, rollRate * dt);
                    transform.Rotate(Vector3.forward, -rollStep, Space.Self);
                }
                // the stick turns the nose directly: more stick, tighter circle
                transform.Rotate(Vector3.up, (stick.x * simpleTurnRate + yawInput * yawRate) * authority * dt, Space.World);
            }
            else
            {
                // roll with the stick, level out when it's centred
                if (Mathf.Abs(stick.x) > 0.04f)
                    transform.Rotate(Vector3.forward, -stick.x * rollRate * dt, Space.Self);
                else
                    AutoLevel(dt);
                // bank turns the nose
                float bank = -transform.right.y;
                // bank is the sine of the bank angle, so a 90° bank turns at the full
                // bankTurnRate.
                transform.Rotate(Vector3.up, (bank * bankTurnRate + yawInput * yawRate) * authority * dt, Space.World);
            }

            // stall: below stall speed the nose drops a little on its own
            if (speed < stallSpeed)
            {
                // The stall target points mostly down with a little of the current heading, at
                // 50°/s.
                Quaternion g = Quaternion.LookRotation(Vector3.down + transform.forward * 0.3f, Vector3.up);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, g, 50f * dt);
            }

            // move, with a sphere sweep so a fast pass doesn't thread between two colliders
            Vector3 from = transform.position;
            Vector3 step = transform.forward * speed * dt;
            // The check runs before the move. On a crash the plane is not moved.
            if (CrashCheck(from, step))
            {
                // shot up by someone before going in: no "CRASHED" cause
                dmg.Hit(9999f, null, dmg.LastAttacker != null && dmg.Health < dmg.maxHealth * 0.999f ? null : "CRASHED");
                return;
            }
            transform.position = from + step;
        }

        void AutoLevel(float dt)
        {
            Vector3 f = transform.forward;
            // LookRotation has no usable up vector when the nose is nearly vertical.
            if (Mathf.Abs(f.y) > 0.97f) return;            // no upright to speak of (straight up or down)
            Quaternion target = Quaternion.LookRotation(f, Vector3.up);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, target, autoLevelRate * dt);
        }

        bool CrashCheck(Vector3 from, Vector3 step)
        {
            // The extra 0.2 m catches contact just past this frame's step.
            int n = Physics.SphereCastNonAlloc(from, crashRadius, step.normalized, hits,
                step.magnitude + 0.2f, ~0, QueryTriggerInteraction.Ignore);
            // SphereCastNonAlloc returns unsorted hits and at most 8 of them. The first hit that
            // is not skipped decides, not the nearest one.
            for (int i = 0; i < n; i++)
            {
                Collider c = hits[i].collider;
                // The plane's own child colliders are never an obstacle.
                if (c.transform.IsChildOf(transform)) continue;
                var other = c.GetComponentInParent<Damageable>();
                if (other == dmg) continue;
                if (other != null && other.kind == TargetKind.Soldier)
                    continue;   // soldiers don't stop a plane
                if (other != null && other.kind == TargetKind.Plane && other.team == dmg.team
                    && other.GetComponent<BomberFlight>() != null)
                    continue;   // escorts fly close to their own bombers
                // bombers pass through other planes
                if (GetComponent<BomberFlight>() != null && other != null && other.kind == TargetKind.Plane) continue;
                if (other != null && other.kind != TargetKind.Structure)
                {
                    // Damage to the other party: a bomber takes 140, any other plane 1e6, and
                    // other units 60. This plane always crashes.
                    other.Hit(other.kind == TargetKind.Plane
                        ? (other.GetComponent<BomberFlight>() != null ? 140f : 1e6f)
                        : 60f, owner, "MID-AIR COLLISION");
                    return true;
                }
                return true;    // terrain or a building - either way it's over
            }
            return false;
        }
    }
}
