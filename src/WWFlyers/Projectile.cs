using UnityEngine;

namespace WWFlyers
{
    /// <summary>Server-side bullet / cannon shell. Simple continuous-sweep collision
    /// so fast pooled projectiles don't tunnel through aircraft.</summary>
    public class Projectile : MonoBehaviour
    {
        public Owner owner;
        public float speed = 420f;
        public float life = 1.4f;
        public float damage = 8f;
        public float armour = 1f;          // multiplies damage vs tanks and guns
        public Vector3 inheritedVelocity;
        public bool visualOnly;            // client replays its own shots: visuals only,
                                           // the host's tracer does the damage and the record

        float t;

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Lifetime is in scaled time, so shots freeze while paused.
            if (t > life) { Destroy(gameObject); return; }
            // The ray covers the whole frame step, including inherited velocity, so fast shots
            // cannot skip a collider.
            var step = (transform.forward * speed + inheritedVelocity) * dt;
            var spark = FxLibrary.I != null ? FxLibrary.I.hitSpark : null;
            if (Physics.Raycast(transform.position, step.normalized, out var hit,
                    step.magnitude, ~0, QueryTriggerInteraction.Ignore))
            {
                var d = hit.collider.GetComponentInParent<Damageable>();
                // Hits on the owner are ignored, and the shot moves on.
                bool isOwn = d != null && owner != null && d.gameObject == owner.gameObject;
                // Visual-only shots stop at scenery but pass through every Damageable.
                if (visualOnly && d == null) { Destroy(gameObject); return; }
                if (visualOnly) { transform.position += step; return; }         // visuals pass through targets
                if (!isOwn)
                {
                    // Structures take no damage but still stop the shot with a spark.
                    if (d != null && d.kind != TargetKind.Structure && !MatchManager.RoundOver)
                    {
                        // armour applies only to tanks and guns.
                        if (owner == null || d.team != owner.team || MatchRules.FriendlyFire)
                            d.Hit(d.kind == TargetKind.Tank || d.kind == TargetKind.Gun
                                ? damage * armour : damage, owner);
                    }
                    FxLibrary.Spawn(spark, hit.point, 1.5f);
                    Destroy(gameObject);
                    return;
                }
            }
            transform.position += step;
        }
    }
}
