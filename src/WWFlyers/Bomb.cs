using UnityEngine;

namespace WWFlyers
{
    /// <summary>A bomb falls under gravity, and on impact it destroys building sections in
    /// its radius. Damage falls off with distance. Soldiers in the radius are thrown and
    /// killed outright.</summary>
    public class Bomb : MonoBehaviour
    {
        /// <summary>0 = bomb, 1 = tank shell, 2 = artillery shell.</summary>
        public byte shellKind;
        /// <summary>Who fired this. An artillery shell without an owner never bursts near a
        /// plane.</summary>
        public Owner owner;
        /// <summary>A visual-only round: it never bursts or damages, and is removed when its
        /// life runs out or it strikes something that cannot be damaged.</summary>
        public bool visualOnly;
        private Vector3 vel;
        private float t;
        public float radius = 16;
        public float damage = 120;
        public float life = 25;
        /// <summary>Multiplies the bomb's impact effect.</summary>
        public float fxScale = 1f;

        /// <summary>Proximity radius at which an artillery shell fired by a non-human bursts
        /// beside a plane.</summary>
        public const float AirburstRadius = 16f;
        /// <summary>Proximity radius at which an artillery shell fired by a human bursts
        /// beside a plane.</summary>
        public const float HumanAirburstRadius = 24f;
        /// <summary>Artillery shell kill radius.</summary>
        public const float ShellKillRadius = 24f;
        /// <summary>Effect scale of a bomb's impact.</summary>
        public const float BombScale = 2.5f;
        /// <summary>Effect scale of the nuke.</summary>
        public const float NukeScale = 3f;
        /// <summary>Effect scale of a tank shell's impact.</summary>
        public const float TankShellScale = 2.8f;

        /// <summary>The falling bomb's look: the catalog's bomb prefab, turned nose-down and
        /// scaled to the era, or a dark capsule when there is none. Only ever the VISUAL -
        /// nothing here decides when it lands or what it hits.</summary>
        public static GameObject CreateVisual()
        {
            var go = new GameObject("Bomb");
            var prefab = BattleCatalog.I != null ? BattleCatalog.I.bombPrefab : null;
            if (prefab == null)
            {
                var body = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                // The primitive's collider is removed so the visual takes no part in physics.
                Destroy(body.GetComponent<Collider>());
                body.transform.SetParent(go.transform, false);
                body.transform.localRotation = Quaternion.Euler(90, 0, 0);
                body.transform.localScale = new Vector3(0.9f, 1.4f, 0.9f);
                body.GetComponent<Renderer>().material.color = new Color(0.12f, 0.12f, 0.12f);
                return go;
            }
            var model = Object.Instantiate(prefab, go.transform);
            foreach (var c in model.GetComponentsInChildren<Collider>()) Destroy(c);
            // Colliders and rigidbodies are stripped from the model so physics doesn't move or
            // stop the visual.
            foreach (var rb in model.GetComponentsInChildren<Rigidbody>()) Destroy(rb);
            // Author axis turned so the model points nose down.
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.Euler(90, 0, 0);
            // A physical length by era, not the prefab's own size.
            const float WwiiBomb = 3.2f;
            float size = MatchRules.CurrentEra == Era.WW2 ? WwiiBomb : 2.4f;
            var rends = model.GetComponentsInChildren<Renderer>();
            if (rends.Length > 0)
            {
                var b = rends[0].bounds;
                foreach (var r in rends) b.Encapsulate(r.bounds);
                float longest = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
                // Scales so the longest side matches the era length. A 8 m model becomes 3.2 m in
                // WW2 (× 0.4).
                if (longest > 0.001f) model.transform.localScale *= size / longest;
                // Centre on the round's own position so its point decides where it bursts.
                b = rends[0].bounds;
                foreach (var r in rends) b.Encapsulate(r.bounds);
                // The model starts at local zero with its bounds centred at c. Placing it at 2 ×
                // position − c shifts it by position − c, which puts that centre on the round's
                // pivot.
                model.transform.localPosition = go.transform.InverseTransformPoint(
                    go.transform.position * 2f - b.center);
            }
            return go;
        }

        public void Launch(Vector3 initialVelocity)
        {
            vel = initialVelocity;
        }

        private void Update()
        {
            // A round still in the air when the round ends must not damage anything.
            if (MatchManager.RoundOver) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            t += dt;
            vel += Physics.gravity * dt;
            Vector3 step = vel * dt;
            // An artillery shell bursts by DISTANCE to an enemy plane, not by a ray.
            if (shellKind == 2 && !visualOnly && owner != null && !MatchManager.RoundOver)
            {
                // Shells fired by humans burst 24 m from a plane, others at 16 m.
                float detR = owner.isHuman ? HumanAirburstRadius : AirburstRadius;
                float r2 = detR * detR;
                foreach (var d in Damageable.All)
                {
                    if (d == null || d.Dead || d.kind != TargetKind.Plane) continue;
                    // Same-side planes don't trigger a burst unless friendly fire is on.
                    if (d.team == owner.team && !MatchRules.FriendlyFire) continue;
                    if ((d.transform.position - transform.position).sqrMagnitude < r2)
                    {
                        Detonate(transform.position);
                        return;
                    }
                }
            }
            // When its 25 s life runs out, a live round bursts where it is. A visual one just
            // vanishes.
            if (t > life)
            {
                if (visualOnly) { Destroy(gameObject); return; }
                Detonate(transform.position);
                return;
            }
            // The ray covers this frame's whole step plus 0.1 m, so a fast round can't skip
            // through a thin collider. It checks all layers and ignores triggers.
            if (Physics.Raycast(transform.position, step.normalized, out var hit, step.magnitude + 0.1f, ~0, QueryTriggerInteraction.Ignore))
            {
                var dmgHit = hit.collider.GetComponentInParent<Damageable>();
                bool isOwn = dmgHit != null && owner != null && dmgHit.gameObject == owner.gameObject;
                // A visual shell passes through anything damageable and stops at the rest.
                if (visualOnly && dmgHit == null) { Destroy(gameObject); return; }
                // Hitting its own shooter isn't a burst. The round keeps flying through it.
                if (!isOwn && !visualOnly)
                {
                    Detonate(hit.point);
                    return;
                }
            }
            transform.position += step;
            if (step.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(step), 5f * dt);
        }

        private void Detonate(Vector3 p)
        {
            // A burst in the last frame of a round must not damage.
            var victims = MatchManager.RoundOver ? new System.Collections.Generic.List<Damageable>()
                : new System.Collections.Generic.List<Damageable>(Damageable.All);
            foreach (var d in victims)
            {
                if (d == null || d.Dead || d.Immune) continue;
                CityBuilding cb = null;
                if (d.kind == TargetKind.Structure)
                {
                    cb = d.GetComponent<CityBuilding>();
                    // Structures other than city buildings are never damaged by a blast.
                    if (cb == null) continue;
                }
                // Neutral targets are hit even when the owner is Neutral. Same-team hits are
                // skipped only without friendly fire.
                if (owner != null && (d.team == owner.team && d.team != Team.Neutral) && !MatchRules.FriendlyFire) continue;
                // A building measures its distance to its own pieces.
                float dist = cb != null ? cb.DistanceTo(p) : Vector3.Distance(p, d.transform.position);
                if (dist > radius) continue;
                string killerName = shellKind == 2 ? "ARTILLERY SHELL"
                    : shellKind == 1 ? "TANK SHELL" : "BOMB";
                if (d.kind == TargetKind.Soldier)
                {
                    FlyingBody.Launch(d.transform, p, radius);
                    // Soldiers die outright anywhere within the radius, with no falloff.
                    d.Hit(9999f, owner, killerName);
                }
                else
                {
                    // Full damage at the centre, falling to 25% at the edge. With damage 120 and
                    // radius 16, a target 8 m away takes 120 × 0.625 = 75.
                    float falloff = 1f - Mathf.Clamp01(dist / radius);
                    d.Hit(damage * (0.25f + 0.75f * falloff), owner, killerName);
                }
            }
            // The blast is sent as code 100 (bomb), 101 (artillery) or 102 (tank shell), with team
            // 0 when there is no owner.
            Net.NetEvents.Boom(p, (byte)(shellKind == 2 ? 101 : shellKind == 1 ? 102 : 100),
                false, owner != null ? (byte)owner.team : (byte)0);
            // fxScale affects only bombs. Shell impacts use fixed scales.
            if (shellKind == 2) FxLibrary.ShellImpact(p, 3f);
            else if (shellKind == 1) FxLibrary.TankShellImpact(p, TankShellScale);
            else FxLibrary.BombImpact(p, BombScale * fxScale);
            Destroy(gameObject);
        }
    }
}
