using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>The built city as ground units see it: a 2 m grid of building footprints and alley barricades,
    /// with routes round them, push-out and line of sight. Outside the city (or with no city) nothing is in the way.</summary>
    public static class CityGrid
    {
        /// <summary>A narrow alley between two buildings, where a barricade goes.</summary>
        public struct Choke
        {
            public Vector3 pos;
            public bool alongZ;
        }
        /// <summary>
        /// Footprint of a building or barricade. ax/az are flattened unit axes with half-sizes
        /// hx/hz along them; ex/ez are the half-extents of its world-aligned bounding rectangle;
        /// top is the roof height.
        /// </summary>
        struct Box { public Vector3 c, ax, az; public float hx, hz, ex, ez, top; }

        public static readonly List<Choke> Chokes = new List<Choke>();
        /// <summary>
        /// The grid spans x -1200..1200 and z 590..1550 in 2 m cells (1200 × 480). The 32 m buckets
        /// tile the same area (75 × 30).
        /// </summary>
        const float Cell = 2f, X0 = -1200f, Z0 = 590f, Bucket = 32f;
        const int W = 1200, H = 480, BW = 75, BH = 30;
        const byte Solid = 1, NoWalk = 2, NoDrive = 4;   // the footprint, +1 m for walkers, +4 m for a towed gun
        static readonly int[] DX = { 1, -1, 0, 0, 1, 1, -1, -1 }, DZ = { 0, 0, 1, -1, 1, -1, 1, -1 };
        static byte[] grid;
        static float[] top;
        static int[] prev, mark;
        static int stamp;
        static List<int>[] buckets;
        static readonly List<Box> boxes = new List<Box>();
        static readonly Queue<int> open = new Queue<int>();
        static readonly List<int> path = new List<int>();
        static readonly Dictionary<long, Vector3> routes = new Dictionary<long, Vector3>();

        public static void Reset()
        {
            grid = null; top = null; buckets = null;
            boxes.Clear(); Chokes.Clear(); routes.Clear();
        }

        /// <summary>Maps the city just built: footprints, the alley chokes (then blocked by their barricades).</summary>
        public static string Survey()
        {
            // A failed or cityless survey leaves grid null, and every query then treats the world
            // as open.
            Reset();
            if (CityBuilder.Root == null) return "CityGrid: no city";
            foreach (var cb in CityBuilding.All)
                if (cb != null && cb.box != null && cb.transform.IsChildOf(CityBuilder.Root.transform))
                {
                    var t = cb.transform;
                    Vector3 c = t.TransformPoint(cb.box.center);
                    Add(c, t.right, t.forward, cb.box.size.x * 0.5f, cb.box.size.z * 0.5f, c.y + cb.box.size.y * 0.5f);
                }
            // Only the buildings are paired. The barricade boxes appended inside this loop lie
            // past houses, so a barricade never forms a choke itself.
            int houses = boxes.Count;
            for (int i = 0; i < houses; i++)
                for (int j = i + 1; j < houses; j++)
                {   // side by side with a gap under 7 m along their shared wall: an alley
                    Box a = boxes[i], b = boxes[j];
                    Vector3 d = b.c - a.c;
                    // A negative gap means the extents overlap on that axis. An alley needs a
                    // 1.5–7 m gap one way and over 6 m of overlap the other.
                    float gx = Mathf.Abs(d.x) - a.ex - b.ex, gz = Mathf.Abs(d.z) - a.ez - b.ez;
                    bool alongZ = gx > 1.5f && gx < 7f && gz < -6f;
                    if (!alongZ && !(gz > 1.5f && gz < 7f && gx < -6f)) continue;
                    // For an alley along z, x is the middle of the gap: a at x 0 with ex 5 and b
                    // at x 16 with ex 5 give gx 6 and x = 0 + (5 + 3) = 8. z is the middle of the
                    // overlap.
                    float x = alongZ ? a.c.x + Mathf.Sign(d.x) * (a.ex + gx * 0.5f) : (Mathf.Max(a.c.x - a.ex, b.c.x - b.ex) + Mathf.Min(a.c.x + a.ex, b.c.x + b.ex)) * 0.5f;
                    float z = !alongZ ? a.c.z + Mathf.Sign(d.z) * (a.ez + gz * 0.5f) : (Mathf.Max(a.c.z - a.ez, b.c.z - b.ez) + Mathf.Min(a.c.z + a.ez, b.c.z + b.ez)) * 0.5f;
                    var p = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);
                    Chokes.Add(new Choke { pos = p, alongZ = alongZ });
                    // The barricade is stored as an ordinary box, so it is rasterised, blocks
                    // routes and cuts sight below 5.5 m above the ground.
                    Add(p, Vector3.right, Vector3.forward, alongZ ? 3.25f : 1.1f, alongZ ? 1.1f : 3.25f, p.y + 5.5f);   // the barricade's block
                }

            grid = new byte[W * H]; top = new float[W * H];
            buckets = new List<int>[BW * BH];
            for (int n = 0; n < boxes.Count; n++)
            {
                Box b = boxes[n];
                // Rasterise 4 m past the extents, the widest margin (NoDrive). Cells beyond the
                // grid edge are clipped.
                int i0 = Mathf.Max(0, Mathf.FloorToInt((b.c.x - b.ex - 4f - X0) / Cell)), i1 = Mathf.Min(W - 1, Mathf.FloorToInt((b.c.x + b.ex + 4f - X0) / Cell));
                int j0 = Mathf.Max(0, Mathf.FloorToInt((b.c.z - b.ez - 4f - Z0) / Cell)), j1 = Mathf.Min(H - 1, Mathf.FloorToInt((b.c.z + b.ez + 4f - Z0) / Cell));
                for (int j = j0; j <= j1; j++)
                    for (int i = i0; i <= i1; i++)
                    {
                        int k = j * W + i;
                        float out2 = Outside(b, Centre(k));
                        // out2 is squared: below 1 is within 1 m, below 16 within 4 m. Where
                        // footprints overlap, a cell keeps the highest roof.
                        if (out2 <= 0f) { grid[k] |= Solid | NoWalk | NoDrive; top[k] = Mathf.Max(top[k], b.top); }
                        else if (out2 < 1f) grid[k] |= NoWalk | NoDrive;
                        else if (out2 < 16f) grid[k] |= NoDrive;
                    }
                // Each bucket lists every box whose extents come within 2 m of it. PushOut only
                // looks at these lists.
                for (int j = Mathf.Max(0, (int)((b.c.z - b.ez - 2f - Z0) / Bucket)); j <= Mathf.Min(BH - 1, (int)((b.c.z + b.ez + 2f - Z0) / Bucket)); j++)
                    for (int i = Mathf.Max(0, (int)((b.c.x - b.ex - 2f - X0) / Bucket)); i <= Mathf.Min(BW - 1, (int)((b.c.x + b.ex + 2f - X0) / Bucket)); i++)
                        (buckets[j * BW + i] ?? (buckets[j * BW + i] = new List<int>())).Add(n);
            }
            int walk = 0;
            foreach (byte g in grid) if ((g & NoWalk) == 0) walk++;
            return "CityGrid: " + houses + " buildings, " + Chokes.Count + " alley chokes, " + (walk * 100 / grid.Length) + "% walkable";
        }

        static void Add(Vector3 c, Vector3 ax, Vector3 az, float hx, float hz, float roof)
        {
            // Flattening keeps a tilted transform's footprint on the ground. A 10 × 4 box turned
            // 90° about y gets ex 2 and ez 5.
            ax.y = az.y = 0f; ax.Normalize(); az.Normalize();
            boxes.Add(new Box { c = c, ax = ax, az = az, hx = hx, hz = hz, top = roof,
                                ex = Mathf.Abs(ax.x) * hx + Mathf.Abs(az.x) * hz, ez = Mathf.Abs(ax.z) * hx + Mathf.Abs(az.z) * hz });
        }

        /// <summary>Squared distance from p to the box's footprint (0 inside).</summary>
        static float Outside(Box b, Vector3 p)
        {
            Vector3 d = p - b.c;
            float ox = Mathf.Max(0f, Mathf.Abs(Vector3.Dot(d, b.ax)) - b.hx), oz = Mathf.Max(0f, Mathf.Abs(Vector3.Dot(d, b.az)) - b.hz);
            return ox * ox + oz * oz;
        }

        static int Idx(Vector3 p, bool clamp)
        {
            // With clamp, a point off the grid maps to the nearest edge cell. Without it, it gives
            // -1, as does any point when there is no grid.
            int i = Mathf.FloorToInt((p.x - X0) / Cell), j = Mathf.FloorToInt((p.z - Z0) / Cell);
            if (clamp) { i = Mathf.Clamp(i, 0, W - 1); j = Mathf.Clamp(j, 0, H - 1); }
            return grid == null || i < 0 || j < 0 || i >= W || j >= H ? -1 : j * W + i;
        }

        static Vector3 Centre(int k) { return new Vector3(X0 + (k % W + 0.5f) * Cell, 0f, Z0 + (k / W + 0.5f) * Cell); }

        static bool Touches(Vector3 a, Vector3 b)
        {
            // If the segment's bounding rectangle misses the grid, the whole segment does too.
            return grid != null && Mathf.Max(a.x, b.x) >= X0 && Mathf.Min(a.x, b.x) <= X0 + W * Cell
                && Mathf.Max(a.z, b.z) >= Z0 && Mathf.Min(a.z, b.z) <= Z0 + H * Cell;
        }

        /// <summary>Can a unit go straight from a to b? Blocked cells at either end (a unit at a wall) don't count.</summary>
        static bool Clear(Vector3 a, Vector3 b, byte mask)
        {
            if (!Touches(a, b)) return true;
            // Samples about every metre, both ends included. n is at least 1, so a zero-length
            // move still samples a cell.
            int n = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b)));
            bool left = false, wall = false;
            for (int s = 0; s <= n; s++)
            {
                int k = Idx(Vector3.Lerp(a, b, (float)s / n), false);
                // Only an open sample, then a blocked one, then an open one fails. Blocked runs at
                // the start or end are ignored, and off-grid samples count as open.
                if (k >= 0 && (grid[k] & mask) != 0) wall = left;
                else { if (wall) return false; left = true; }
            }
            return true;
        }

        /// <summary>Line of sight cut by a building (below its roof).</summary>
        public static bool Blocked(Vector3 from, Vector3 to)
        {
            if (!Touches(from, to)) return false;
            // The endpoints are skipped, so a unit standing in or at a wall doesn't block its own
            // view. Coincident points give n 0 and are never blocked.
            int n = Mathf.CeilToInt(Vector3.Distance(from, to));
            for (int s = 1; s < n; s++)
            {
                Vector3 p = Vector3.Lerp(from, to, (float)s / n);
                int k = Idx(p, false);
                if (k >= 0 && (grid[k] & Solid) != 0 && p.y < top[k]) return true;
            }
            return false;
        }

        /// <summary>Moves p out of any footprint it overlaps by radius, along the shortest way out (so a walker slides along the wall).</summary>
        public static bool PushOut(ref Vector3 p, float radius, Vector3 moveDir, float step)
        {
            int k = Idx(p, false);
            // Every box is ringed by 4 m of NoDrive cells, so a cell without that flag has nothing
            // close enough to push against. This also returns before buckets is read when there is
            // no grid.
            if (k < 0 || (grid[k] & NoDrive) == 0) return false;
            // k >= 0 puts p on the grid, so truncation yields a valid bucket.
            var list = buckets[(int)((p.z - Z0) / Bucket) * BW + (int)((p.x - X0) / Bucket)];
            if (list == null) return false;
            bool moved = false;
            foreach (int n in list)
            {
                Box b = boxes[n];
                Vector3 d = p - b.c;
                float lx = Vector3.Dot(d, b.ax), lz = Vector3.Dot(d, b.az);
                float px = b.hx + radius - Mathf.Abs(lx), pz = b.hz + radius - Mathf.Abs(lz);
                if (px <= 0f || pz <= 0f) continue;
                // Push along whichever local axis needs the shorter move, so motion along the wall
                // is kept.
                p += px < pz ? b.ax * (lx < 0f ? -px : px) : b.az * (lz < 0f ? -pz : pz);
                moved = true;
            }
            return moved;
        }

        /// <summary>The way to head from `from` toward goal round the buildings; false when straight on is fine
        /// (or no route is found). A vehicle keeps 4 m off the walls.</summary>
        public static bool Steer(Vector3 from, Vector3 goal, out Vector3 dir, bool vehicle)
        {
            dir = Vector3.zero;
            byte mask = vehicle ? NoDrive : NoWalk;
            if (grid == null || Clear(from, goal, mask)) return false;
            int s = Open(Idx(from, true), mask), g = Open(Idx(goal, true), mask);
            // Cell indices are below 576000, so the pair packs into a long without collision. The
            // low bit separates walkers from vehicles.
            long key = ((long)s * W * H + g) * 2 + (vehicle ? 1 : 0);
            // The heading stored is the one worked out from the first caller's position in cell s.
            // Later callers in the same cell reuse it.
            if (!routes.TryGetValue(key, out dir))
            {
                // The cache is dropped wholesale instead of evicted entry by entry.
                if (routes.Count > 4096) routes.Clear();
                routes[key] = dir = Route(s, g, mask, from);
            }
            return dir != Vector3.zero;
        }

        /// <summary>The nearest cell open to this mask (within 16 m), else k itself.</summary>
        static int Open(int k, byte mask)
        {
            if ((grid[k] & mask) == 0) return k;
            int x = k % W, z = k / W;
            // Square rings of 1 to 8 cells (16 m). Top and bottom rows are scanned in full, other
            // rows only at their two ends. The first open cell in ring order wins.
            for (int r = 1; r <= 8; r++)
                for (int dz = -r; dz <= r; dz++)
                    for (int dx = -r; dx <= r; dx += (dz == -r || dz == r) ? 1 : 2 * r)
                    {
                        int nx = x + dx, nz = z + dz;
                        if (nx >= 0 && nz >= 0 && nx < W && nz < H && (grid[nz * W + nx] & mask) == 0) return nz * W + nx;
                    }
            return k;
        }

        /// <summary>Breadth-first from the start to the goal (or, when that is out of reach, to the searched cell
        /// nearest it); the farthest cell of that route within 40 cells in plain view gives the heading.</summary>
        static Vector3 Route(int s, int g, byte mask, Vector3 from)
        {
            if (s == g) return Vector3.zero;
            // Two 576000-int arrays, allocated only when the first route is searched.
            if (prev == null) { prev = new int[W * H]; mark = new int[W * H]; }
            // mark is only cleared when the stamp would wrap, not on every search.
            if (++stamp == int.MaxValue) { System.Array.Clear(mark, 0, mark.Length); stamp = 1; }
            open.Clear(); open.Enqueue(s); mark[s] = stamp; prev[s] = -1;
            int end = s, gx = g % W, gz = g / W, near = int.MaxValue;
            // At most 60000 cells are dequeued. On running out, end holds the dequeued cell
            // nearest the goal.
            for (int budget = 60000; open.Count > 0 && budget > 0 && end != g; budget--)
            {
                int k = open.Dequeue(), x = k % W, z = k / W;
                int dist = (x - gx) * (x - gx) + (z - gz) * (z - gz);
                if (dist < near) { near = dist; end = k; }
                for (int d = 0; d < 8; d++)
                {
                    int nx = x + DX[d], nz = z + DZ[d], n = nz * W + nx;
                    if (nx < 0 || nz < 0 || nx >= W || nz >= H || mark[n] == stamp || (grid[n] & mask) != 0) continue;
                    if (d >= 4 && ((grid[z * W + nx] & mask) != 0 || (grid[nz * W + x] & mask) != 0)) continue;   // no cutting corners
                    mark[n] = stamp; prev[n] = k; open.Enqueue(n);
                }
            }
            path.Clear();
            // prev[s] is -1, which ends the walk back, so the path runs from end to s and
            // path[Count - 1] is s.
            for (int k = end; k >= 0; k = prev[k]) path.Add(k);
            // The search never left the start cell, so there is no heading.
            if (path.Count < 2) return Vector3.zero;
            int best = path[path.Count - 2];
            // Scanning from near to far, the last cell in a clear line wins: the farthest visible
            // cell within 40 steps. The first step is the fallback.
            for (int i = path.Count - 2; i >= 0 && i >= path.Count - 41; i--)
                if (Clear(from, Centre(path[i]), mask)) best = path[i];
            Vector3 dir = Centre(best) - from;
            dir.y = 0f;
            return dir.normalized;
        }
    }
}
