using UnityEngine;

namespace WWFlyers
{
    /// <summary>A trooper falling from a plane: gravity arc, then a chute, then on landing the same
    /// object gets a grace period and a SoldierBot. The SoldierBot must not exist before the drop
    /// finishes, or its own ground handling fights the descent.</summary>
    public class Paratrooper : MonoBehaviour
    {
        public const byte NetChuting = 250, NetGrace = 251;
        const float Grace = 3f;        // seconds of immunity once down
        const float Terminal = 36f;    // freefall speed cap before the chute opens
        const float ChuteSpeed = 5.5f; // resting descent under canopy, m/s

        Damageable dmg;
        Collider box;
        Team team;
        Vector3 vel, wind;
        float openAt, graceUntil;
        bool open, landed;

        /// <summary>`initialVelocity` is the inherited plane momentum, so a diving jet's troops land
        /// downrange instead of under it.</summary>
        public void Begin(Team t, Vector3 initialVelocity)
        {
            team = t;
            dmg = GetComponent<Damageable>();
            box = GetComponent<Collider>();
            if (dmg != null) { dmg.Immune = true; dmg.Chuting = true; }   // untouchable while falling
            if (box != null) box.enabled = false;           // cannot be shot while falling
            vel = initialVelocity;
            wind = Random.insideUnitCircle * 2.5f;
            wind = new Vector3(wind.x, 0f, wind.y);
            openAt = Time.time + Random.Range(1.2f, 2.2f);
        }

        void Update()
        {
            // Until Begin has run, or on an object without a Damageable, dmg is null and the
            // component removes itself.
            if (dmg == null) { Destroy(this); return; }
            if (landed)
            {
                if (Time.time >= graceUntil)
                {
                    dmg.Immune = false;   // grace over
                    // This removes only this component. The trooper object and its SoldierBot
                    // stay.
                    Destroy(this);
                }
                return;
            }
            float dt = Time.deltaTime;
            Vector3 p = transform.position;
            // The ray starts 3 m up so it still finds the ground after a frame's step sinks
            // slightly into it. With no ground hit, the trooper never lands.
            bool groundOk = GroundBelow(p, out float groundY);

            // Chute after a short freefall, or the moment the ground is close
            if (!open && (Time.time >= openAt || (groundOk && p.y - groundY < 30f)))
            {
                open = true;
                Chute.AttachCanopy(transform, true);
            }

            if (!open)
            {
                // Gravity is 22 m/s², capped at 36 m/s down. Falling from rest reaches the cap in
                // about 1.6 s.
                vel.y = Mathf.Max(vel.y - 22f * dt, -Terminal);
                // The exponential drag is frame-rate independent: horizontal speed keeps e^-0.5 ≈
                // 61% per second.
                float drag = Mathf.Exp(-0.5f * dt);
                vel.x *= drag; vel.z *= drag;
            }
            else
            {
                // Under the canopy, vertical speed eases to 5.5 m/s at 30 m/s², so 36 m/s bleeds
                // off in about 1 s. Horizontal speed eases toward the wind.
                vel.y = Mathf.MoveTowards(vel.y, -ChuteSpeed, 30f * dt);
                vel.x = Mathf.MoveTowards(vel.x, wind.x, 3f * dt);
                vel.z = Mathf.MoveTowards(vel.z, wind.z, 3f * dt);
            }

            Vector3 next = p + vel * dt;

            // The landing height comes from the ray cast at the current position, not at next.
            if (groundOk && next.y <= groundY + 0.05f)
            {
                Land(new Vector3(next.x, groundY, next.z));
                return;
            }
            transform.position = next;
        }

        /// <summary>Height of the nearest surface below that does not belong to a Damageable.</summary>
        static bool GroundBelow(Vector3 p, out float y)
        {
            y = 0f;
            RaycastHit[] hits = Physics.RaycastAll(p + Vector3.up * 3f, Vector3.down, 3000f, Physics.AllLayers, QueryTriggerInteraction.Ignore);
            float best = float.MaxValue; bool found = false;
            foreach (var h in hits)
            {
                if (h.collider.GetComponentInParent<Damageable>() != null) continue; // another unit, not ground
                if (h.distance < best) { best = h.distance; y = h.point.y; found = true; }
            }
            return found;
        }

        void Land(Vector3 at)
        {
            landed = true;
            graceUntil = Time.time + Grace;

            // A chute can drift into a building. Push it out horizontally and seat it on the terrain.
            if (CityGrid.PushOut(ref at, 1.2f, Vector3.zero, 0f))
                at.y = BattleCatalog.TerrainHeight(at.x, at.z);

            transform.position = at;
            // Keep its yaw, drop any pitch
            transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);

            dmg.Chuting = false;
            var canopy = transform.Find(Chute.CanopyName);
            if (canopy != null) Destroy(canopy.gameObject);
            Chute.SpawnGround(at);

            // The collider comes back only once the trooper is seated and the canopy is gone.
            if (box != null) box.enabled = true;

            // Only add a SoldierBot if the trooper does not already carry one.
            if (GetComponent<SoldierBot>() == null)
            {
                var bot = gameObject.AddComponent<SoldierBot>();
                bot.team = team;
                bot.hunt = true;
                bot.ApplyType(SoldierClasses.BotTypeFor(dmg.netId));
            }
        }
    }
}
