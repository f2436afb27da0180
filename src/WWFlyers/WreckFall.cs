/*
 * Moves a falling wreck each frame under gravity and horizontal drag until it nears the terrain or
 * a collider below, or a time limit runs out, then crushes buildings at that spot and destroys
 * itself. Begin creates the object and sets its state, and Update does the rest; airships fall
 * faster at most, drag harder and crush a wider area.
 */
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// A shot-down plane's wreck falls to the ground and crushes what is under it when it gets there.
    /// Faster, bigger, angrier for airships.
    /// </summary>
    public class WreckFall : MonoBehaviour
    {
        Vector3 vel;
        float t, size, halfHeight;
        bool airship;

        public static void Begin(Vector3 pos, Vector3 velocity, Bounds lb, bool airship)
        {
            var go = new GameObject("Wreck (falling)");
            go.transform.position = pos;
            var f = go.AddComponent<WreckFall>();
            f.airship = airship;
            f.halfHeight = lb.extents.y;
            // A 22 m bounds diagonal gives a size of 2, clamped to 0.8..3.2; size scales the
            // ground margin, the downward ray and the crush radius.
            f.size = Mathf.Clamp(lb.size.magnitude / 11f, 0.8f, 3.2f);
            f.vel = airship
                ? velocity * 0.7f + Vector3.up * 1.5f
                : velocity * 0.85f;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (airship)
            {
                vel.y = Mathf.Max(vel.y - 7.5f * dt, -26f);
                vel.x *= 1f - 0.22f * dt;
                vel.z *= 1f - 0.22f * dt;
            }
            else
            {
                // Gravity grows with time, 7.5 m/s² at t=5, and fall speed is capped at 17 m/s.
                vel.y = Mathf.Max(vel.y - (4.5f + t * 0.6f) * dt, -17f);
                vel.x *= 1f - 0.08f * dt;
                vel.z *= 1f - 0.08f * dt;
            }
            transform.position += vel * dt;

            Vector3 p = transform.position;
            float ground = BattleCatalog.TerrainHeight(p.x, p.z);
            // The downward raycast catches buildings or other colliders below the wreck, but only
            // after 1 s for airships or 0.8 s otherwise.
            bool hit = airship
                ? (p.y - halfHeight * 0.6f <= ground || (t > 1f && Physics.Raycast(p, Vector3.down, halfHeight * 0.7f, ~0, QueryTriggerInteraction.Ignore)))
                : (p.y - 1.5f * size <= ground || (t > 0.8f && Physics.Raycast(p, Vector3.down, 2.2f * size, ~0, QueryTriggerInteraction.Ignore)));
            // Even without a hit, the wreck ends after 22 s for airships or 30 s otherwise.
            if (!hit && t <= (airship ? 22f : 30f)) return;

            // The crush point's height is raised to at least zero.
            if (!MatchManager.RoundOver)
                CityBuilding.CrushAt(new Vector3(p.x, Mathf.Max(ground, 0f), p.z), airship ? 34f : 9f * size);
            Destroy(gameObject);
        }
    }
}
