using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// Scorch patch dropped where a ground unit died: a dark crater with a soft burnt ring,
    /// hugging the terrain and dissolving away after two minutes. Built as one cheap vertex-
    /// coloured disc mesh; shared module-wide, capped at 70 alive, never in batch mode.
    public class Crater : MonoBehaviour
    {
        /// <summary>
        /// 28 segments per ring give 1 centre vertex plus 4 rings of 28, so 113 vertices and 28 + 3
        /// × 56 = 196 triangles per crater.
        /// </summary>
        const int Segments = 28;
        const int MaxAlive = 70;
        /// <summary>
        /// Fading starts at age 95 (Life − FadeTime); at age 107.5 alpha is (120 − 107.5) / 25 =
        /// 0.5.
        /// </summary>
        const float Life = 120f, FadeTime = 25f;
        // centre, mid, inner scar, outer scorch, rim → radius fraction, tint
        static readonly float[] R = { 0, 0.42f, 0.72f, 0.88f, 1.12f };
        /// <summary>
        /// The rim alpha is 0, so the outer edge blends into the ground with no hard border.
        /// </summary>
        static readonly Color[] Cols =
        {
            new Color(0.05f, 0.04f, 0.035f, 0.97f), // center: burnt black
            new Color(0.09f, 0.07f, 0.055f, 0.95f), // mid
            new Color(0.17f, 0.12f, 0.08f, 0.88f),  // inner scar, singed brown
            new Color(0.30f, 0.22f, 0.14f, 0.80f),  // scorch ring, fading out
            new Color(0.26f, 0.20f, 0.13f, 0f)      // outer rim, scorch gone
        };

        static Material mat;
        static readonly List<Crater> alive = new List<Crater>();
        float born;
        Material own;

        public static void Make(Vector3 pos, float radius)
        {
            // Radii under 1 make no crater at all.
            if (Application.isBatchMode || radius < 1f) return;
            if (mat == null)
            {
                var sh = Shader.Find("Sprites/Default");
                if (sh == null) return; // shader not loaded: no crater
                mat = new Material(sh) { name = "CraterMat" };
            }

            // height above the ground per ring; the scorch ring rises with the crater's size
            float[] lift = { 0.05f, 0.10f, 0.14f, 0.34f * Mathf.Clamp(radius / 9f, 0.5f, 1.6f), 0.06f };
            var verts = new List<Vector3>();
            var cols  = new List<Color32>();
            var tris  = new List<int>();
            // A random start angle keeps the segment layout from lining up between craters.
            float yaw = Random.value * Mathf.PI * 2f;
            for (int ring = 0; ring < R.Length; ring++)
            {
                // Ring 0 is a single centre vertex. The vertex at ring r, segment i has index 1 +
                // (r − 1) × Segments + i, which the index loops below rely on.
                int cnt = ring == 0 ? 1 : Segments;
                for (int i = 0; i < cnt; i++)
                {
                    float a = yaw + i * Mathf.PI * 2f / Segments;
                    // wobble the outer rings so it reads as scorched ground, not a geometric disc
                    float wob = ring == 0 ? 1f : 1f + (Mathf.PerlinNoise(i * 0.45f + pos.x, pos.z * 0.1f) - 0.5f) * 0.28f;
                    float bx = pos.x + (ring == 0 ? 0 : Mathf.Cos(a) * R[ring] * radius * wob);
                    float bz = pos.z + (ring == 0 ? 0 : Mathf.Sin(a) * R[ring] * radius * wob);
                    // Each vertex samples the terrain itself, so the disc follows slopes instead
                    // of staying flat.
                    verts.Add(new Vector3(bx, BattleCatalog.TerrainHeight(bx, bz) + lift[ring], bz));
                    cols.Add(Cols[ring]);
                }
            }
            // The fan and the ring quads both wind clockwise seen from above, so every face points
            // up.
            int inner1 = 1;
            for (int i = 0; i < Segments; i++)
            {
                tris.Add(0);
                tris.Add(inner1 + (i + 1) % Segments);
                tris.Add(inner1 + i);
            }
            // Each pass joins ring and ring + 1, so the outermost ring never starts a pass.
            for (int ring = 1; ring < R.Length - 1; ring++)
            {
                int aStart = 1 + (ring - 1) * Segments, bStart = aStart + Segments;
                for (int i = 0; i < Segments; i++)
                {
                    int n = (i + 1) % Segments;
                    tris.Add(aStart + i); tris.Add(aStart + n); tris.Add(bStart + i);
                    tris.Add(aStart + n); tris.Add(bStart + n); tris.Add(bStart + i);
                }
            }
            var mesh = new Mesh { name = "CraterMesh" };
            mesh.SetVertices(verts);
            mesh.SetColors(cols);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();

            var go = new GameObject("Crater");
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            // Fading this copy leaves the shared mat and other craters untouched. OnDestroy frees
            // it.
            var own = new Material(mat);                 // per-crater copy, only its alpha changes
            mr.sharedMaterial = own;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;

            var c = go.AddComponent<Crater>();
            c.born = Time.time;
            c.own = own;
            alive.Add(c);
            // Over the cap, the oldest craters are evicted first. The entry may already be a
            // destroyed object, hence the null check.
            while (alive.Count > MaxAlive)
            {
                if (alive[0] != null) Destroy(alive[0].gameObject);
                alive.RemoveAt(0);
            }
        }

        void OnDestroy()
        {
            // Eviction may already have removed this entry; Remove then does nothing.
            alive.Remove(this) ;
            if (own != null) Destroy(own);
            var f = GetComponent<MeshFilter>();
            // Each crater builds its own mesh, so it is freed with it.
            if (f != null && f.sharedMesh != null) Destroy(f.sharedMesh);
        }

        void Update()
        {
            float age = Time.time - born;
            if (age > Life) { Destroy(gameObject); return; }
            if (age > Life - FadeTime && own != null)
                own.color = new Color(1f, 1f, 1f, Mathf.Clamp01((Life - age) / FadeTime));
        }
    }
}
