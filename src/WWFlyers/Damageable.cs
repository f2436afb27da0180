using System;
using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// Anything that can take gunfire: a plane, tank, gun, or soldier.
    public class Damageable : MonoBehaviour
    {
        public TargetKind kind = TargetKind.Soldier;
        public Team team;
        public float maxHealth = 20f;
        public ushort netId;        // assigned at spawn
        public int recId;           // the PilotRecord this object belongs to
        public int scoreValue = 10; // points the killer gets
        public string displayName = "";
        public GameObject deathFx;
        public float destroyDelay;
        public event Action<Damageable, Owner> Killed; // (this, killer)
        public event Action<float> Damaged;            // hit feedback for the local view
        public static event Action<Damageable, Owner> AnyKilled;
        public static event Action<Damageable, float> AnyDamage; // (target, amount dealt)

        float health;
        bool healthInit;
        /// <summary>
        /// Lazy init lets maxHealth be set after AddComponent and still be the starting health.
        /// </summary>
        public float Health { get { if (!healthInit) { health = maxHealth; healthInit = true; } return health; } private set { healthInit = true; health = value; } }
        public bool Dead { get; private set; }
        public string LastCause { get; private set; } = "";   // how/who killed it last, for the obituary
        public bool Immune;     // ignores damage entirely
        public Owner LastAttacker { get; private set; }
        public bool Chuting;    // paratrooper under canopy
        public bool Thrown;     // launched by an explosion: leaves no corpse

        public static readonly List<Damageable> All = new List<Damageable>();

        /// <summary>
        /// All holds only enabled objects; disabling one hides it from Nearest.
        /// </summary>
        void OnEnable() { All.Add(this); }
        void OnDisable() { All.Remove(this); }

        /// <summary>
        /// Skips dead, immune, same-team and Team.None objects. A target exactly at maxDist is
        /// excluded. Returns null when nothing qualifies.
        /// </summary>
        public static Damageable Nearest(Team team, Vector3 from, float maxDist, int kindMask)
        {
            Damageable best = null;
            float bestSq = maxDist * maxDist;
            foreach (var d in All)
            {
                if (d.Dead || d.Immune || d.team == team || d.team == Team.None) continue;
                // Bit n of kindMask stands for the TargetKind with value n; build it with Mask.
                if ((kindMask & (1 << (int)d.kind)) == 0) continue;
                float sq = (d.transform.position - from).sqrMagnitude;
                if (sq < bestSq) { bestSq = sq; best = d; }
            }
            return best;
        }

        /// <summary>
        /// With no kinds the mask is 0, which matches nothing in Nearest.
        /// </summary>
        public static int Mask(params TargetKind[] kinds)
        {
            int m = 0;
            foreach (var k in kinds) m |= 1 << (int)k;
            return m;
        }

        public void SetHealthFraction(float f)
        {
            if (Dead) return;
            float prev = Health;
            // The 0.01 floor means this never kills. Raising health fires no events.
            Health = Mathf.Max(0.01f, maxHealth * Mathf.Clamp01(f));
            if (Health < prev)
            {
                AnyDamage?.Invoke(this, prev - Health);
                if (kind == TargetKind.Plane) Sfx.PlaneHit(transform.position, prev - Health); // a real ding, not a pistol crack
            }
        }

        // Restore full health and bring the body back to life.
        public void Heal() { health = maxHealth; healthInit = true; Dead = false; }

        public void Hit(float amount, Owner attacker) { Hit(amount, attacker, null); }

        // cause overrides the kill credit (air strikes etc.; null falls back to the attacker’s kind)
        public void Hit(float amount, Owner attacker, string cause)
        {
            // Non-positive amounts are ignored, so Hit never heals.
            if (Dead || Immune || amount <= 0f) return;
            // A null attacker keeps the previous one, so the kill credit goes to the last known
            // shooter.
            if (attacker != null) LastAttacker = attacker;
            // With no attacker and no cause, LastCause keeps its old value.
            if (cause == null && attacker != null) cause = CauseOf(attacker);
            if (cause != null) LastCause = cause;
            Health -= amount;
            // any bullet striking a plane rings it
            if (kind == TargetKind.Plane) Sfx.PlaneHit(transform.position, amount);
            AnyDamage?.Invoke(this, amount);
            Damaged?.Invoke(amount);
            if (Health <= 0f) Die();
        }

        // human-readable cause tag for the feed: "AIR FIRE", "TANK FIRE", etc.
        public static string CauseOf(Owner attacker)
        {
            var d = attacker != null ? attacker.GetComponent<Damageable>() : null;
            if (d == null) return "ENEMY FIRE";
            switch (d.kind)
            {
                case TargetKind.Plane:   return "AIR FIRE";
                case TargetKind.Tank:    return "TANK FIRE";
                case TargetKind.Gun:     return "CANNON FIRE";
                case TargetKind.Soldier: return "INFANTRY FIRE";
                default:                 return "ENEMY FIRE";
            }
        }

        public void Die()
        {
            // The guard makes Die run once even if Hit and other callers overlap.
            if (Dead) return;
            Dead = true;
            Health = 0f;
            FxLibrary.Explode(transform.position, deathFx, kind);
            // ground vehicles vanish leaving a fireball behind (just the explosion, no wreck mesh)
            if (kind == TargetKind.Tank || kind == TargetKind.Gun)
                foreach (var r in GetComponentsInChildren<Renderer>()) r.enabled = false;
            // a downed soldier leaves a crumpled body, unless a blast tossed it away (Thrown)
            if (kind == TargetKind.Soldier && !Thrown) Corpse.Spawn(transform);
            // Handlers run before Destroy, which also takes effect only later, so the object is
            // still readable.
            Killed?.Invoke(this, LastAttacker);
            AnyKilled?.Invoke(this, LastAttacker);
            if (destroyDelay <= 0f) Destroy(gameObject);
            else Destroy(gameObject, destroyDelay);
        }
    }
}
