/*
 * Turns a plane's object into a falling wreck. Begin adds this component with 85% of the plane's
 * velocity. Setup then strips the colliders, derives a size factor from the bounds, sets off a
 * burst of effects and attaches smoke and fire. Each frame, Update applies growing gravity and
 * horizontal drag until the wreck nears the ground or has fallen for 30 s, and then calls Land,
 * whose landed flag ends all motion. Land crushes buildings unless in client mode, makes a crater
 * and debris, and removes the object after 45 s.
 */
using UnityEngine;

namespace WWFlyers
{
    // Plane wreck: falls smoking with the speed the plane had, crashes, crushes what is under it,
    // burns a while and goes.
    public class PlaneCarcass : MonoBehaviour
    {
        Vector3 vel;
        float t, size, rollRate;
        bool landed;
        Bounds lb;

        public static void Begin(GameObject holder, Vector3 inheritedVelocity)
        {
            PlaneCarcass c = holder.AddComponent<PlaneCarcass>();
            c.vel = inheritedVelocity * 0.85f;
            c.Setup();
        }

        void Setup()
        {
            foreach (Collider col in GetComponentsInChildren<Collider>()) Destroy(col);
            lb = UnitFactory.LocalBounds(gameObject, transform);
            // The bounds diagonal is divided by 11 and clamped to 0.8–3.2, so a 22-unit diagonal
            // gives 2; this factor scales the effects, the ground clearance and the crush radius.
            size = Mathf.Clamp(lb.size.magnitude / 11f, 0.8f, 3.2f);
            rollRate = Random.Range(-120f, 120f);
            FxLibrary fx = FxLibrary.I;
            if (fx == null) return;
            Vector3 p = transform.position;
            FxLibrary.Spawn(fx.explosionBig, p, 6f, 2.5f * size);
            FxLibrary.PlayPlaneBoom(null, p);
            for (int k = 0; k < 4; k++)
                fx.SpawnDebris(p, vel + Random.onUnitSphere * Random.Range(5f, 12f),
                    new Vector3(Random.Range(0.4f, 1.2f), 0.1f, Random.Range(0.4f, 1.5f)) * size, k < 1, true);
            FxLibrary.Attach(fx.smokeTrail, transform, lb.center, 1.5f * size);
            FxLibrary.Attach(fx.fireLoop, transform, lb.center, 1.2f * size);
        }

        void Update()
        {
            if (landed) return;
            float dt = Time.deltaTime; t += dt;
            // Gravity grows with time as 4.5 + 0.6t (10.5 after 10 s), and the fall speed is
            // capped at 17.
            vel.y = Mathf.Max(vel.y - (4.5f + t * 0.6f) * dt, -17f);
            vel.x *= 1f - 0.08f * dt; vel.z *= 1f - 0.08f * dt;
            transform.position += vel * dt;
            if (vel.sqrMagnitude > 1f)   // the nose follows the fall, spinning about it
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(vel), 45f * dt);
            transform.Rotate(0f, 0f, rollRate * dt, Space.Self);

            Vector3 p = transform.position;
            float ground = BattleCatalog.TerrainHeight(p.x, p.z);
            // The bottom is taken as 1.5×size below the pivot, and the downward ray for other
            // surfaces only counts after 0.8 s.
            bool hit = p.y - 1.5f * size <= ground
                || (t > 0.8f && Physics.Raycast(p, Vector3.down, 2.2f * size, ~0, QueryTriggerInteraction.Ignore));
            // After 30 s the wreck lands wherever it is, and the landing height is never below 0.
            if (hit || t > 30f) Land(new Vector3(p.x, Mathf.Max(ground, 0f), p.z));
        }

        // Crash: flatten what is under it, leave the wreck burning in a scorch and clear it away later.
        void Land(Vector3 at)
        {
            landed = true;
            if (!Net.NetSession.IsClientMode) CityBuilding.CrushAt(at, 9f * size);   // clients leave the city to the server
            transform.position = at + Vector3.up * lb.extents.y * 0.3f;
            transform.rotation = Quaternion.Euler(Random.Range(-8f, 8f), transform.eulerAngles.y, Random.Range(-25f, 25f));
            Crater.Make(at, 5f * size);
            FxLibrary fx = FxLibrary.I;
            if (fx != null)
            {
                FxLibrary.Spawn(fx.explosionBig, at + Vector3.up, 8f, 3f * size);
                FxLibrary.PlayPlaneBoom(null, at);
                for (int k = 0; k < 5; k++)
                    fx.SpawnDebris(at + Vector3.up, new Vector3(Random.Range(-1f, 1f), Random.Range(0.4f, 1f), Random.Range(-1f, 1f)) * Random.Range(6f, 14f),
                        new Vector3(Random.Range(0.4f, 1.2f), 0.1f, Random.Range(0.4f, 1.5f)) * size, k < 2, true);
            }
            Destroy(gameObject, 45f);
        }
    }
}
