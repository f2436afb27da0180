/*
 * Launch flags a blasted soldier as thrown and, when there are graphics and an art child, clones
 * that art into a copy with no scripts or colliders that carries this component. Update then flies
 * the copy ballistically, tumbling, until it falls to terrain height or 8 seconds pass. It then
 * lays the copy flat, sinks it after 9 seconds and destroys it at 13. Launch fills vel, axis and
 * spin straight after AddComponent, before the copy's first Update.
 */
using UnityEngine;

namespace WWFlyers
{
    /// A soldier thrown by a blast: a copy of his body flies away from it, tumbling, lands,
    /// lies for a while, sinks and goes. The soldier himself leaves no corpse (Thrown).
    public class FlyingBody : MonoBehaviour
    {
        Vector3 vel, axis;
        /// <summary>
        /// landedAt stays -1 in flight; any t stored in it switches Update to the lying phase.
        /// </summary>
        float spin, t, landedAt = -1f;

        public static void Launch(Transform body, Vector3 blastCentre, float radius)
        {
            var d = body.GetComponent<Damageable>();
            if (d != null) d.Thrown = true;
            if (Application.isBatchMode || body.childCount == 0) return;
            Transform art = body.GetChild(0);
            GameObject clone = Instantiate(art.gameObject, art.position, art.rotation);
            clone.name = "Thrown Body";
            clone.transform.localScale = art.lossyScale;
            // The copy's scripts are removed before this component is added, so only its own
            // Update runs on the copy.
            foreach (MonoBehaviour mb in clone.GetComponentsInChildren<MonoBehaviour>()) DestroyImmediate(mb);
            foreach (Collider c in clone.GetComponentsInChildren<Collider>()) DestroyImmediate(c);
            Animator an = clone.GetComponentInChildren<Animator>();
            if (an != null) an.enabled = false;   // frozen in the pose the blast caught

            Vector3 away = body.position - blastCentre; away.y = 0f;
            if (away.sqrMagnitude < 0.01f) away = Random.insideUnitSphere;
            away.y = 0f;
            // This is 1 at the centre and 0 at the radius. For example, 3 m from a 12 m blast
            // gives 0.75, so 12.25 m/s outward and 10.25 m/s up.
            float near = 1f - Mathf.Clamp01(Vector3.Distance(body.position, blastCentre) / Mathf.Max(radius, 0.1f));
            var f = clone.AddComponent<FlyingBody>();
            f.vel = away.normalized * Mathf.Lerp(4f, 15f, near) + Vector3.up * Mathf.Lerp(5f, 12f, near);
            f.axis = Random.onUnitSphere;
            f.spin = Random.Range(250f, 650f);
        }

        void Update()
        {
            float dt = Time.deltaTime; t += dt;
            Vector3 p = transform.position;
            if (landedAt >= 0f)
            {
                float lying = t - landedAt;
                if (lying > 9f) transform.position = p + Vector3.down * 0.4f * dt;   // sinks into the ground
                if (lying > 13f) Destroy(gameObject);
                return;
            }
            vel.y -= 9.81f * dt;
            p += vel * dt;
            transform.position = p;
            transform.Rotate(axis, spin * dt, Space.World);
            float ground = BattleCatalog.TerrainHeight(p.x, p.z);
            if ((vel.y < 0f && p.y <= ground) || t > 8f)
            {
                landedAt = t;
                transform.SetPositionAndRotation(new Vector3(p.x, ground + 0.1f, p.z),
                    Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Quaternion.Euler(-90f, 0f, 0f));   // flat on his back
            }
        }
    }
}
