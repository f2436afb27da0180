using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Static XZ grid of circular obstacles that bots steer around and hide behind. It is built
    /// lazily on the first query.
    /// </summary>
    public static class ObstacleMap
    {
        public struct Obstacle { public Vector2 c; public float r; public bool big; } // big = tank-proof cover

        const float Cell = 40f;
        static Dictionary<long, List<Obstacle>> grid;
        static int builtFor = -1;
        static readonly List<Obstacle> tmp = new List<Obstacle>();

        /// <summary>
        /// cz is cast to uint so a negative value cannot sign-extend into cx's high half: (1, -1)
        /// gives 0x1_FFFFFFFF.
        /// </summary>
        static long Key(int cx, int cz) => ((long)cx << 32) ^ (uint)cz;

        static void Build()
        {
            // The grid is keyed by catalog instance; with no catalog the key is 0.
            int map = BattleCatalog.I != null ? BattleCatalog.I.GetInstanceID() : 0;
            if (grid != null && builtFor == map) return; // built once per map, kept for the match
            builtFor = map;
            grid = new Dictionary<long, List<Obstacle>>();

            // Trees + big rocks: children of Nature on the solids layer.
            GameObject nat = GameObject.Find("Nature");
            if (nat != null)
                foreach (Transform t in nat.transform)
                {
                    // Only layer 29 counts; children cut by RoadGaps are skipped.
                    if (t.gameObject.layer != 29 || RoadGaps.IsCut(t)) continue; // decorative flora is not cover
                    Bounds b = BoundsOf(t);
                    if (b.size.y < 0.7f) continue; // flowers, bushes, playground bits
                    // Radius is 0.4 of width plus depth, clamped to 0.7 to 7: a 3 by 3 footprint
                    // gives 2.4.
                    float rr = Mathf.Clamp(0.4f * (b.size.x + b.size.z), 0.7f, 7f);
                    // Squat shapes that are shorter than 0.9 of their widest side count as big,
                    // but only from radius 2. Tall trees never count.
                    bool rockish = b.size.y < 0.9f * Mathf.Max(b.size.x, b.size.z);
                    Add(new Obstacle { c = new Vector2(b.center.x, b.center.z), r = rr, big = rockish && rr >= 2f });
                }

            // Trench furniture: sandbag walls, bunkers and barricades are all hard cover.
            GameObject tr = GameObject.Find("Trenches");
            if (tr != null)
                foreach (Transform t in tr.transform)
                {
                    string n = t.name;
                    if (RoadGaps.IsCut(t)) continue;
                    bool sand = n.StartsWith("Sand Bags Wall");
                    if (sand || n.IndexOf("Bunker", System.StringComparison.OrdinalIgnoreCase) >= 0
                        || n.IndexOf("Barricade", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Bounds b = BoundsOf(t);
                        if (sand)
                            AddLong(b); // long walls are added as a row of pieces
                        else
                            Add(new Obstacle { c = new Vector2(b.center.x, b.center.z),
                                r = Mathf.Clamp(0.4f * (b.size.x + b.size.z), 1.5f, 8f), big = true });
                    }
                }

            // Roadside cave mouths: big enough to hide behind and to send a bot for.
            GameObject rs = GameObject.Find("RoadScenery");
            if (rs != null)
                foreach (Transform cave in rs.transform)
                {
                    if (!cave.name.StartsWith("Cave")) continue;
                    foreach (Transform c in cave)
                    {
                        // Cave pieces without any collider are not cover.
                        if (c.GetComponentInChildren<Collider>() == null) continue;
                        Bounds b = BoundsOf(c);
                        Add(new Obstacle { c = new Vector2(b.center.x, b.center.z),
                            r = Mathf.Clamp(0.4f * (b.size.x + b.size.z), 1.5f, 9f), big = true });
                    }
                }
        }

        /// <summary>Break the cache so the next query rebuilds. For scenery built or moved mid-match.</summary>
        public static void Invalidate() => grid = null;

        /// <summary>Split a long barrier into a row of circles along its long axis.</summary>
        static void AddLong(Bounds b)
        {
            bool alongX = b.size.x >= b.size.z;
            float len = alongX ? b.size.x : b.size.z;
            // Circle radius is half the wall's thickness plus 0.6, at least 0.9.
            float d = Mathf.Max(0.9f, (alongX ? b.size.z : b.size.x) * 0.5f + 0.6f);
            // Circles are spaced about 1.5 radii apart. A 10 by 1 wall gives d = 1.1 and n = 7,
            // with centres from -4.45 to +4.45.
            int n = Mathf.Max(1, Mathf.CeilToInt(len / (d * 1.5f)));
            for (int i = 0; i < n; i++)
            {
                // A single piece sits at the centre; otherwise the ends are inset by d.
                float off = n == 1 ? 0f : (i / (float)(n - 1) - 0.5f) * (len - d);
                Vector2 p = alongX ? new Vector2(b.center.x + off, b.center.z) : new Vector2(b.center.x, b.center.z + off);
                Add(new Obstacle { c = p, r = d, big = true });
            }
        }

        static Bounds BoundsOf(Transform t)
        {
            Renderer[] rs = t.GetComponentsInChildren<Renderer>();
            // With no renderers the bounds have zero size: nature objects then fail the height
            // check, and the rest get their minimum radius.
            if (rs.Length == 0) return new Bounds(t.position, Vector3.zero);
            Bounds b = rs[0].bounds;
            for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
            return b;
        }

        static void Add(Obstacle o)
        {
            // FloorToInt keeps negatives in the right cell: x = -1 falls in cell -1, not 0.
            long k = Key(Mathf.FloorToInt(o.c.x / Cell), Mathf.FloorToInt(o.c.y / Cell));
            if (!grid.TryGetValue(k, out var l)) grid[k] = l = new List<Obstacle>();
            l.Add(o);
        }

        /// <summary>Gather obstacles overlapping the square [p-reach, p+reach] in XZ.</summary>
        public static void Near(Vector3 p, float reach, List<Obstacle> into)
        {
            Build();
            into.Clear();
            // Every cell touching the square is scanned, so a reach over 40 covers several cells
            // per axis.
            int x0 = Mathf.FloorToInt((p.x - reach) / Cell), x1 = Mathf.FloorToInt((p.x + reach) / Cell);
            int z0 = Mathf.FloorToInt((p.z - reach) / Cell), z1 = Mathf.FloorToInt((p.z + reach) / Cell);
            for (int cx = x0; cx <= x1; cx++)
                for (int cz = z0; cz <= z1; cz++)
                    if (grid.TryGetValue(Key(cx, cz), out var l)) into.AddRange(l);
        }

        // --- queries ---------------------------------------------------

        /// <summary>Steer around what's ahead. Returns dir unchanged when the way is clear.</summary>
        public static Vector3 Steer(Vector3 p, Vector3 dir, float lookAhead, float clearance)
        {
            // The 8 m margin catches obstacles whose centre lies beyond lookAhead but whose radius
            // reaches in. Results go into the shared tmp list, which each query overwrites.
            Near(p, lookAhead + 8f, tmp);
            Vector3 push = Vector3.zero;
            for (int i = 0; i < tmp.Count; i++)
            {
                Obstacle o = tmp[i];
                Vector3 to = new Vector3(o.c.x - p.x, 0f, o.c.y - p.z);
                // dir is taken as unit length, so ahead is a distance along it.
                float ahead = Vector3.Dot(to, dir);
                if (ahead < -o.r || ahead > lookAhead + o.r) continue; // behind us or too far ahead
                Vector3 lat = to - dir * ahead;
                float d = lat.magnitude, keep = o.r + clearance;
                if (d >= keep) continue;
                // An obstacle dead on the line pushes towards Cross(up, dir), the right-hand side.
                Vector3 away = d > 0.01f ? -lat / d : Vector3.Cross(Vector3.up, dir);
                // nearer the obstacle and nearer us = harder push
                push += away * (keep - d) / keep * (1f + 0.5f * Mathf.Clamp01(1f - ahead / lookAhead));
            }
            if (push == Vector3.zero) return dir;
            // Pushes are summed and weighted 1.6 against dir; the result is kept flat.
            Vector3 steer = dir + push * 1.6f;
            steer.y = 0f;
            // If the push cancels dir out, the original dir is returned.
            return steer.sqrMagnitude > 0.0001f ? steer.normalized : dir;
        }

        /// <summary>Nearest cover spot: a point on the threat's far side of an obstacle, within
        /// search range, that still keeps us inside the threat's engage range (we must be able to
        /// shoot back). No cover at an acceptable spot = false.</summary>
        public static bool FindCover(Vector3 p, Vector3 enemy, float search, float fireRange,
                                     bool bigOnly, float minR, out Vector3 spot)
        {
            Near(p, search, tmp);
            float best = float.MaxValue;
            // When nothing qualifies, spot stays at p.
            spot = p;
            for (int i = 0; i < tmp.Count; i++)
            {
                Obstacle o = tmp[i];
                if (o.r < minR) continue;
                if (bigOnly && !o.big) continue;
                Vector3 oc = new Vector3(o.c.x, 0f, o.c.y);
                Vector3 away = oc - enemy;
                away.y = 0f;
                // An enemy within 1 m of the centre gives no usable far side.
                if (away.sqrMagnitude < 1f) continue;
                away.Normalize();
                // a point behind the obstacle, slightly off the enemy line for angles
                Vector3 side = Vector3.Cross(Vector3.up, away) * (((i + Mathf.FloorToInt(p.x)) & 1) == 0 ? 1f : -1f);
                // The spot is r + 1.3 from the centre: 3.3 m for a radius-2 obstacle.
                Vector3 s = oc + (away * 0.8f + side * 0.6f).normalized * (o.r + 1.3f);
                float dTo = new Vector2(s.x - p.x, s.z - p.z).magnitude;
                if (dTo > search) continue;
                float dEnemy = new Vector2(s.x - enemy.x, s.z - enemy.z).magnitude;
                if (dEnemy > fireRange * 0.95f) continue; // we would be out of the fight
                // Terrain height is looked up only for the spot that wins.
                if (dTo < best) { best = dTo; s.y = BattleCatalog.TerrainHeight(s.x, s.z); spot = s; }
            }
            return best < float.MaxValue;
        }
    }
}
