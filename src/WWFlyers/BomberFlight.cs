/*
 * Flies a bomber or airship toward the formation slot that EscortDirector gives it, and drops its
 * bombs across a fixed band of world z. Each frame, Update turns heading error into roll and yaw,
 * height error into pitch, and along-track slot error into a throttle target, then calls BombRun.
 * BombRun works out how far a bomb carries forward while it falls and shifts the drop window back
 * by that distance. On the first frame inside the window it spaces the remaining bombs evenly
 * across it.
 */
using UnityEngine;

namespace WWFlyers
{
    [RequireComponent(typeof(PlaneController))]
    public class BomberFlight : MonoBehaviour
    {
        public int index;
        public float right;
        public float back;
        public float alt;
        public bool airship;
        public float cruise = 28f;
        PlaneController pc;
        BombBay bay;
        Damageable dmg;
        float nextDrop;
        bool running;
        float interval = 1f;
        public bool Alive => dmg != null && !dmg.Dead;
        public bool PastCity => transform.position.z > 1545f;
        public int BombsLeft => bay != null ? bay.bombs : 0;
        void Awake()
        {
            dmg = GetComponent<Damageable>();
        }
        void Start()
        {
            pc = GetComponent<PlaneController>();
            bay = GetComponent<BombBay>();
            dmg = GetComponent<Damageable>();
            pc.speed = cruise;
            // Seeds the throttle so that it matches cruise speed on the controller's min-to-max
            // scale before steering takes over.
            pc.throttle = Mathf.InverseLerp(pc.minSpeed, pc.maxSpeed, cruise);
            // The very short cooldown means the drop spacing comes from BombRun's interval rather
            // than from the bay.
            if (bay != null) { bay.cooldown = 0.04f; bay.reload = 1e6f; }
        }
        void Update()
        {
            var director = EscortDirector.I;
            // When it returns early, the previous stick and throttle values are left in place.
            if (dmg == null || dmg.Dead || director == null || !director.Running || MatchManager.RoundOver) return;
            Vector3 p = transform.position;
            Vector3 slot = director.SlotWorld(this);
            Vector3 fwd = director.AnchorForward;
            // Aims at a point ahead of the slot, at least 40 units out, so the heading error stays
            // small once the plane sits in place. At speed 28 this lead is 70.
            Vector3 goal = slot + fwd * Mathf.Max(40f, pc.speed * 2.5f);
            Vector3 h = transform.forward;
            h.y = 0f;
            if (h.sqrMagnitude < 0.01f) h = fwd;
            Vector3 to = goal - p;
            to.y = 0f;
            float psi = to.sqrMagnitude < 1f ? 0f : Vector3.SignedAngle(h, to, Vector3.up);
            // Bank angle from the world y of the right and up axes. It is zero when level and
            // positive when the right wing is down.
            float bank = Mathf.Atan2(-transform.right.y, transform.up.y) * Mathf.Rad2Deg;
            float rollWant = airship ? 0f : Mathf.Clamp(psi * 0.40f, -14f, 14f);
            float rollIn = Mathf.Clamp((rollWant - bank) / 20f, -1f, 1f);
            float yawIn = Mathf.Clamp(psi / 12f, -1f, 1f);
            float pitch = Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f)) * Mathf.Rad2Deg;
            float pitchWant = Mathf.Clamp((slot.y - p.y) * 0.07f, -7f, 7f);
            float pitchIn = Mathf.Clamp((pitchWant - pitch) / 8f, -1f, 1f);
            pc.stick = Vector2.MoveTowards(pc.stick, new Vector2(rollIn, pitchIn), 2f * Time.deltaTime);
            pc.yawInput = yawIn;
            float along = Vector3.Dot(slot - p, fwd);
            // Adds 0.3 to the speed target per unit the slot lies ahead. With cruise 28 and the
            // slot 20 ahead, want is 34, inside the band of about 20 to 37.
            float want = Mathf.Clamp(cruise + along * 0.3f, cruise * 0.72f, Mathf.Min(pc.maxSpeed, cruise * 1.32f));
            pc.throttle = Mathf.Clamp01(Mathf.InverseLerp(pc.minSpeed, pc.maxSpeed, want + transform.forward.y * pc.climbSlowdown));
            pc.throttleDelta = 0f;
            BombRun(p);
        }
        void BombRun(Vector3 p)
        {
            if (bay == null || bay.bombs <= 0) return;
            float fall = Mathf.Max(30f, p.y - 7f);
            // Lead is the horizontal distance covered during a free fall from 7 above the current
            // height, using at least 30 units. The window edges move back by this lead so that the
            // bombs land inside the band.
            float lead = pc.speed * Mathf.Sqrt(2f * fall / -Physics.gravity.y);
            float win0 = 609f - lead + 10f;
            float win1 = 1521f - lead - 10f;
            if (!(p.z > win0 && p.z < win1 && Mathf.Abs(p.x) < 1178f))
                return;
            if (!running)
            {
                running = true;
                // Divides the window's crossing time by the bombs left and scales it by 0.96, so
                // the last drop comes before the exit. The random start offset staggers the
                // planes.
                interval = Mathf.Max(0.12f, (win1 - win0) / Mathf.Max(5f, pc.speed) / Mathf.Max(1, bay.bombs) * 0.960f);
                nextDrop = Time.time + Random.value * 0.4f;
            }
            if (Time.time < nextDrop) return;
            nextDrop = Time.time + interval;
            if (bay.Drop() && bay.LastBomb != null)
            {
                var bm = bay.LastBomb;
                bm.radius = 24f;
                bm.damage = 200f;
                bm.fxScale = 0.7f;
            }
        }
    }
}
