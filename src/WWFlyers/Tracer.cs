using UnityEngine;

namespace WWFlyers
{
    /// <summary>Spawns tracer bullets and records them for the network. One shared
    /// material for all tracers keeps them batched.</summary>
    public static class Tracer
    {
        static Material mat;

        /// <summary>Client self-shot: identical visuals to a replayed tracer, no
        /// physics, nothing broadcast.</summary>
        public static void FireVisual(Vector3 from, Vector3 dir, float speed,
            float width, Vector3 inherited = default, float life = 1.4f)
        {
            // No owner, zero damage and no record, so this shot can hit nothing and sends no
            // network event.
            var p = Fire(from, Quaternion.LookRotation(dir), null, speed, 0f,
                inherited, life, width, record: false);
            // Fire returns null once the round is over.
            if (p != null) p.visualOnly = true;
        }

        public static Projectile Fire(Vector3 from, Quaternion rot, Owner owner,
            float speed, float damage, Vector3 inherited, float life = 1.4f,
            float width = 0.18f, bool record = true)
        {
            if (MatchManager.RoundOver) return null;   // no fire after time-up
            Sfx.Shot(from, speed, width);
            if (record)
            {
                // Replays need the shooter's identity even with no tracer footage.
                Damageable sd;
                // The sent velocity includes the inherited velocity. The id is 0 when there is no
                // owner or the owner has no Damageable.
                Net.NetEvents.Shot(from, rot * Vector3.forward * speed + inherited, width,
                    (owner != null && owner.TryGetComponent(out sd)) ? sd.netId : (ushort)0);
            }

            var go = new GameObject("Tracer");
            go.transform.SetPositionAndRotation(from, rot);
            var p = go.AddComponent<Projectile>();
            p.owner = owner; p.speed = speed; p.damage = damage;
            p.inheritedVelocity = inherited; p.life = life;

            var tr = go.AddComponent<TrailRenderer>();
            // Created once on first use and shared by every tracer afterwards.
            if (mat == null) mat = new Material(Shader.Find("Sprites/Default"));
            tr.material = mat;
            tr.time = 0.035f;
            tr.startWidth = width;
            tr.endWidth = 0f;
            // A hot cartridge-yellow core to a fading red tip reads as a bullet
            // streaking past.
            tr.startColor = new Color(1f, 0.9f, 0.5f);
            tr.endColor = new Color(1f, 0.5f, 0.1f, 0f);
            if (Night.On)
            {
                // At night wider rounds read as an obvious streak, the small arms
                // as a thin line.
                bool shell = width >= 0.29f;
                // At night a 0.18 round gets a 0.288 start width and a 0.07 s trail. A 0.3 shell
                // gets 1.5 to 0.36 over 0.16 s.
                tr.time = shell ? 0.16f : 0.07f;
                tr.startWidth = shell ? width * 5f : width * 1.6f;
                tr.endWidth = shell ? width * 1.2f : 0f;
                if (shell)
                {
                    tr.startColor = new Color(1f, 0.62f, 0.25f);
                    tr.endColor = new Color(1f, 0.18f, 0.05f, 0f);
                }
            }
            return p;
        }
    }
}
