using UnityEngine;

namespace WWFlyers
{
    /// Proper cover for the ground war: the Trenches/Nature scatter's sandbag walls, hay bales, piles and
    /// hedges are low slabs soldiers could see and shoot over. This scales each one up so its top reaches
    /// full cover height (3 m) while its base stays put: sandbag walls are stretched in height only, the
    /// other props grow uniformly, and barbed wire is raised to 2.4 m. Each root is processed once; other
    /// children are left alone.
    public static class CoverRaiser
    {
        public static void Ensure()
        {
            foreach (string root in new[] { "Trenches", "Nature" })
            {
                GameObject go = GameObject.Find(root);
                // The Raised marker makes repeat calls no-ops, so props are never scaled twice.
                if (go == null || go.GetComponent<Raised>() != null) continue;
                go.AddComponent<Raised>();
                // Only direct children are checked; nested props keep their size.
                foreach (Transform t in go.transform)
                {
                    string n = t.name;
                    bool wall = n.StartsWith("Sand Bags Wall") || n.StartsWith("SM_Env_Sandbag_");
                    bool pile = n.StartsWith("SM_Prop_Hay_") || n.StartsWith("SM_Prop_Barrel_Pile")
                        || n.StartsWith("SM_Prop_Crate_Pile") || n.StartsWith("SM_Env_Hedge_Bush")
                        || n.StartsWith("SM_Veh_Car_01_Damaged");
                    if (wall || pile) Raise(t, wall);
                    else if (n.StartsWith("SM_Prop_Wire_") || n.StartsWith("SM_Prop_Fence_Wire"))
                        Raise(t, false, WireTop, 6f);
                    // Trench sandbag walls and bunker entrances go on the obstacle layer.
                    if (root == "Trenches" && (wall || t.name.StartsWith("Bunker Entrance")))
                        foreach (Collider c in t.GetComponentsInChildren<Collider>())
                            c.gameObject.layer = 29;
                }
            }
        }

        /// Height of full cover above the ground.
        public const float CoverTop = 3f;
        /// Height barbed wire is raised to.
        public const float WireTop = 2.4f;

        /// Scales the object (walls in Y only, so a wall keeps its length; everything else uniformly) so its
        /// top reaches `top` above the ground, then moves it back so its base stays where it was. `cap`
        /// bounds the scale factor; without one, walls grow at most ×4 and other props ×2.8.
        static void Raise(Transform t, bool stretchOnly, float top = CoverTop, float cap = 0f)
        {
            Renderer[] rs = t.GetComponentsInChildren<Renderer>();
            if (rs.Length == 0) return;
            Bounds b = rs[0].bounds;
            for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
            // Ground is sampled under the bounds centre only.
            float ground = BattleCatalog.TerrainHeight(b.center.x, b.center.z);
            float h = b.size.y;
            float need = top - (b.min.y - ground); // how tall the object must be to reach the top
            if (h < 0.05f || b.max.y - ground >= top - 0.05f || need <= h) return; // too flat to scale, or already high enough
            // Worked example: base on the ground, 0.8 m tall, so need is 3 m and need/h is 3.75. A
            // wall gets ×3.75 and ends 3 m tall; a pile is capped at ×2.8 and ends 2.24 m tall.
            float f = Mathf.Min(need / h, cap > 0f ? cap : (stretchOnly ? 4f : 2.8f));
            Vector3 s = t.localScale;
            t.localScale = stretchOnly ? new Vector3(s.x, s.y * f, s.z) : s * f;
            // Scaling about the pivot moves the base, so re-measure the renderers after scaling
            // and shift the object until its lowest point is back at the old base height.
            float goal = b.min.y;
            b = rs[0].bounds;
            for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
            t.position += Vector3.up * (goal - b.min.y);
        }

        /// <summary>
        /// Marker component with no behaviour.
        /// </summary>
        class Raised : MonoBehaviour { }
    }
}
