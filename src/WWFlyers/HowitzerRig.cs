using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>Splits a howitzer mesh so the barrel/cradle part becomes its own object rotating
    /// about a pivot at the cradle trunnions.</summary>
    public static class HowitzerRig
    {
        /// <summary>
        /// Mesh-local point. The barrel object is placed here and its vertices are shifted by it,
        /// so it rotates about this point.
        /// </summary>
        static readonly Vector3 Pivot = new Vector3(0f, 0.95f, 0.1f); // cradle trunnions

        /// <summary>
        /// Keyed by source mesh, so every howitzer sharing a mesh reuses one split. A null value
        /// means no barrel island was found.
        /// </summary>
        static readonly Dictionary<Mesh, (Mesh cradle, Mesh barrel, float restDeg)?> cache = new Dictionary<Mesh, (Mesh, Mesh, float)?>();

        /// <summary>For any Howitzer: make the barrel part a real rig (rotates, camera stays up on
        /// the carriage). Returns the barrel transform, or null if no part of the mesh fits.</summary>
        /// <param name="restDeg">The model's level aim, derived from the barrel's actual geometry
        /// (pivot height vs muzzle).</param>
        public static Transform Build(Transform root, out float restDeg)
        {
            restDeg = 0f;
            foreach (MeshFilter mf in root.GetComponentsInChildren<MeshFilter>())
            {
                Mesh mesh = mf.sharedMesh;
                MeshRenderer mr = mf.GetComponent<MeshRenderer>();
                if (mesh == null || mr == null) continue;
                // An already built barrel rig is reused; the mesh split is the fallback for bare meshes.
                Transform authored = mf.transform.Find("Howitzer Barrel");
                if (authored != null) { restDeg = authored.GetComponent<HowitzerBarrel>().restDeg; return authored; }
                // Vertices of meshes that are not readable cannot be fetched, so only readable
                // Howitzer meshes are split.
                if (!mesh.name.StartsWith("Howitzer") || !mesh.isReadable) continue;
                // Null results and entries whose meshes were destroyed are split again.
                if (!cache.TryGetValue(mesh, out var split) || split == null || split.Value.cradle == null || split.Value.barrel == null)
                    cache[mesh] = split = Split(mesh);
                if (split == null) return null;
                mf.sharedMesh = split.Value.cradle;

                GameObject piece = new GameObject("Howitzer Barrel");
                // worldPositionStays false makes Pivot a position in the filter's local space.
                piece.transform.SetParent(mf.transform, false);
                piece.transform.localPosition = Pivot;
                piece.AddComponent<MeshFilter>().sharedMesh = split.Value.barrel;
                piece.AddComponent<MeshRenderer>().sharedMaterials = mr.sharedMaterials;
                // One script per piece so its rest is readable at call time.
                piece.AddComponent<HowitzerBarrel>().restDeg = restDeg = split.Value.restDeg;
                return piece.transform;
            }
            return null;
        }

        static (Mesh cradle, Mesh barrel, float restDeg)? Split(Mesh src)
        {
            Vector3[] v = src.vertices; int[] t = src.triangles; Vector3[] n = src.normals; Vector2[] uv = src.uv;
            // Positions that round to the same 1 mm cell share an id, so seams split for normals
            // or UVs join one island. For example, x 0.12341 and 0.12349 both become 123.
            const float QUANT = 0.001f;
            var qmap = new Dictionary<Vector3Int, int>();
            int[] qId = new int[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                Vector3Int q = Vector3Int.RoundToInt(v[i] / QUANT);
                if (!qmap.TryGetValue(q, out int id)) { id = qmap.Count; qmap[q] = id; }
                qId[i] = id;
            }
            // Union-find over welded positions: each connected island of triangles gets one root
            int[] parent = new int[qmap.Count];
            // Path halving keeps the union-find chains short.
            int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
            for (int i = 0; i < parent.Length; i++) parent[i] = i;
            // All three corners of a triangle are merged into one root.
            for (int i = 0; i < t.Length; i += 3) { int a = Find(qId[t[i]]); parent[Find(qId[t[i + 1]])] = a; parent[Find(qId[t[i + 2]])] = Find(a); }
            var bounds = new Dictionary<int, Bounds>();
            for (int i = 0; i < v.Length; i++)
            {
                int id = Find(qId[i]);
                if (bounds.TryGetValue(id, out Bounds b)) { b.Encapsulate(v[i]); bounds[id] = b; }
                else bounds[id] = new Bounds(v[i], Vector3.zero);
            }
            // The barrel/cradle islands: centred forward of Z -0.25, X within 0.15 of the gun line,
            // and above 0.8 m.
            var pieces = new HashSet<int>();
            foreach (var kv in bounds)
            {
                Vector3 c = kv.Value.center;
                if (c.z > -0.25f && Mathf.Abs(c.x) < 0.15f && c.y > 0.8f) pieces.Add(kv.Key);
            }
            if (pieces.Count == 0) return null;

            var cradleTris = new List<int>(); var barrelTris = new List<int>();
            float noseZ = float.MinValue, noseY = 0f;
            for (int i = 0; i < t.Length; i += 3)
            {
                // The corners of a triangle always share a root, so the first corner decides.
                bool barrel = pieces.Contains(Find(qId[t[i]]));
                var dst = barrel ? barrelTris : cradleTris;
                for (int k = 0; k < 3; k++)
                {
                    dst.Add(t[i + k]);
                    // farthest-forward point of the barrel part = the muzzle
                    if (barrel && v[t[i + k]].z > noseZ) { noseZ = v[t[i + k]].z; noseY = v[t[i + k]].y; }
                }
            }
            // For example, a muzzle at y 1.45, z 2.1 gives atan2(0.5, 2.0), about 14 degrees. A
            // positive value means the muzzle sits above the pivot.
            float restDeg = Mathf.Atan2(noseY - Pivot.y, noseZ - Pivot.z) * Mathf.Rad2Deg;
            // Only the barrel is shifted, so the pivot lands at its origin.
            return (Subset(src, v, n, uv, cradleTris, Vector3.zero), Subset(src, v, n, uv, barrelTris, Pivot), restDeg);
        }

        // Copy a triangle range into its own mesh, optionally shifting vertices so a rotation
        // pivot lands at the barrel object's origin.
        static Mesh Subset(Mesh src, Vector3[] v, Vector3[] n, Vector2[] uv, List<int> tris, Vector3 shift)
        {
            var remap = new Dictionary<int, int>();
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>();
            int[] newTris = new int[tris.Count];
            for (int i = 0; i < tris.Count; i++)
            {
                int o = tris[i];
                if (!remap.TryGetValue(o, out int id))
                {
                    id = verts.Count; remap[o] = id;
                    verts.Add(v[o] - shift);
                    // Normals and UVs are copied only when the source arrays match the vertex
                    // count; otherwise normals are recalculated.
                    if (n.Length == v.Length) norms.Add(n[o]);
                    if (uv.Length == v.Length) uvs.Add(uv[o]);
                }
                newTris[i] = id;
            }
            // DontUnloadUnusedAsset keeps the generated mesh from being unloaded as an unused
            // asset while it is cached.
            Mesh m = new Mesh { name = src.name + "_part", hideFlags = HideFlags.DontUnloadUnusedAsset };
            m.SetVertices(verts);
            if (norms.Count == verts.Count) m.SetNormals(norms);
            if (uvs.Count == verts.Count) m.SetUVs(0, uvs);
            m.SetTriangles(newTris, 0);
            m.RecalculateBounds();
            if (norms.Count != verts.Count) m.RecalculateNormals();
            return m;
        }
    }
}
