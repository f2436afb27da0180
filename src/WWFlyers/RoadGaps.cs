using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// DES PORTES dans le décor. On recense les morceaux du décor qui font mur (tranchées,
    /// sacs, barricades, bunkers, haies, murs, fils, pièges à chars sous « Trenches » et
    /// « Nature ») ; ceux qui coupent une route sont MASQUÉS : rendu coupé, collisions
    /// coupées, cache des obstacles invalidée.
    /// </summary>
    public static class RoadGaps
    {
        /// <summary>
        /// Half the road width in metres. A piece is cut when it overlaps the 20 m band around a
        /// road's centre line.
        /// </summary>
        public const float HalfWidth = 10f;
        /// <summary>Pièces du décor, reliées à leurs rendus/collisions d'origine.</summary>
        class Piece
        {
            public Transform t;
            public Bounds b;
            public Renderer[] rs;
            public Collider[] cs;
            /// <summary>
            /// Each renderer and collider's enabled state at collection time. Uncut pieces go back
            /// to this state, so parts that started disabled stay disabled.
            /// </summary>
            public bool[] rsOn;
            public bool[] csOn;
        }
        static List<Piece> pieces;
        /// <summary>
        /// Instance ID of the catalog the list was built for. -1 never matches, so the first call
        /// always collects.
        /// </summary>
        static int builtFor = -1;
        static readonly HashSet<Transform> cut = new HashSet<Transform>();
        /// <summary>
        /// int.MinValue forces the next Apply to run even if the seed is unchanged.
        /// </summary>
        static int cutSeed = int.MinValue;
        static bool cutTraffic;

        public static bool IsCut(Transform t) => cut.Contains(t);

        static bool WallLike(string root, string n)
        {
            if (root == "Trenches")
                return n.StartsWith("Trench") || n.StartsWith("Sand Bags Wall")
                    || n.StartsWith("Barricade") || n.StartsWith("Bunker");
            return n.StartsWith("SM_Env_Sandbag_") || n.StartsWith("SM_Prop_Wire_")
                || n.StartsWith("SM_Prop_Fence") || n.StartsWith("SM_Env_Hedge")
                || n.StartsWith("SM_Env_Wall") || n.StartsWith("SM_Prop_Barricade")
                || n.StartsWith("SM_Env_Tank_Trap") || n.StartsWith("SM_Prop_Tank_Trap");
        }

        /// <summary>
        /// Recense une fois par catalogue les enfants directs des racines du décor qui font
        /// mur, avec leur boîte et l'état d'origine de leurs rendus et collisions.
        /// </summary>
        static void Collect()
        {
            int cat = BattleCatalog.I != null ? BattleCatalog.I.GetInstanceID() : 0;
            // Collection runs again only when the catalog object changes. Pieces spawned later
            // under the roots are not picked up.
            if (pieces != null && builtFor == cat) return;
            builtFor = cat;
            pieces = new List<Piece>();
            // A new catalog brings new transforms, so the old cut set and the Apply cache are both
            // dropped.
            cut.Clear();
            cutSeed = int.MinValue;
            foreach (var root in new[] { "Trenches", "Nature" })
            {
                var holder = GameObject.Find(root);
                if (holder == null) continue;
                // Only direct children of each root are tested by name. Deeper objects count as
                // part of their parent piece.
                foreach (Transform t in holder.transform)
                {
                    if (!WallLike(root, t.name)) continue;
                    var rs = t.GetComponentsInChildren<Renderer>();
                    var cs = t.GetComponentsInChildren<Collider>();
                    // A piece with neither renderers nor colliders has nothing to switch off.
                    if (rs.Length == 0 && cs.Length == 0) continue;
                    Bounds b;
                    if (rs.Length > 0)
                    {
                        b = rs[0].bounds;
                        for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
                    }
                    else
                    {
                        // morceau SANS rendu : boîte des collisionneurs
                        b = cs[0].bounds;
                        for (int i = 1; i < cs.Length; i++) b.Encapsulate(cs[i].bounds);
                    }
                    var p = new Piece
                    {
                        t = t, b = b, rs = rs, cs = cs,
                        rsOn = new bool[rs.Length], csOn = new bool[cs.Length]
                    };
                    for (int i = 0; i < rs.Length; i++) p.rsOn[i] = rs[i].enabled;
                    for (int i = 0; i < cs.Length; i++) p.csOn[i] = cs[i].enabled;
                    pieces.Add(p);
                }
            }
        }

        /// <summary>
        /// Une des trois routes traverse-t-elle le morceau (z entre les deux bouches, élargi
        /// de 15 m)? La route est une bande de 2 × HalfWidth, testée au bas, au milieu et au
        /// haut du morceau en z.
        /// </summary>
        static bool OnRoad(Bounds b, float zS, float zN)
        {
            float z0 = Mathf.Min(zS, zN) - 15f, z1 = Mathf.Max(zS, zN) + 15f;
            // Pieces wholly outside the mouths, widened by 15 m, are never cut. Example: mouths at
            // -410 and 410 give a window of -425 to 425.
            if (b.max.z < z0 || b.min.z > z1) return false;
            for (int road = 0; road < BattleRoad.Count; road++)
            {
                for (int i = 0; i <= 2; i++)
                {
                    // Only the near, middle and far z of the box are sampled. A road that bends
                    // into the box between samples is missed.
                    float z = Mathf.Lerp(b.min.z, b.max.z, i * 0.5f);
                    float xr = BattleRoad.X(road, z);
                    // Example: road centre x=5 and box min.x=12 gives 15 > 12, so the piece is
                    // cut.
                    if (xr + HalfWidth > b.min.x && xr - HalfWidth < b.max.x) return true;
                }
            }
            return false;
        }

        /// <summary>Applique les portes pour la graine de routes et le mode courants : masque
        /// les morceaux sur les routes, rend les autres à leur état d'origine et invalide la
        /// cache des obstacles.</summary>
        public static void Apply(bool trafficMode)
        {
            if (BattleCatalog.I == null) return;
            Collect();
            // Skips the work when neither the road seed nor the mode changed since the last pass.
            if (cutSeed == BattleRoad.Seed && cutTraffic == trafficMode) return;
            cutSeed = BattleRoad.Seed;
            cutTraffic = trafficMode;
            float zA = RoadScenery.MouthZ(Team.Allies, trafficMode);
            float zC = RoadScenery.MouthZ(Team.Central, trafficMode);
            int n = 0;
            foreach (var p in pieces)
            {
                // A destroyed piece compares equal to null in Unity and is skipped. It stays in
                // the list.
                if (p.t == null) continue;
                bool cuts = OnRoad(p.b, zA, zC);
                if (cuts) { cut.Add(p.t); n++; } else { cut.Remove(p.t); }
                for (int i = 0; i < p.rs.Length; i++)
                    if (p.rs[i] != null) p.rs[i].enabled = !cuts && p.rsOn[i];
                for (int i = 0; i < p.cs.Length; i++)
                    if (p.cs[i] != null) p.cs[i].enabled = !cuts && p.csOn[i];
            }
            // Colliders have just changed, so any cached obstacle data would be stale.
            ObstacleMap.Invalidate();
            Debug.Log("[RoadGaps] " + n + " wall pieces opened for the roads (seed "
                + BattleRoad.Seed + ")");
        }
    }
}
