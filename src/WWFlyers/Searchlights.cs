using UnityEngine;
using System.Collections.Generic;

namespace WWFlyers
{
    /// <summary>At night the city puts up its anti-aircraft searchlights. Each one sweeps the
    /// sky and locks onto an Allied plane within reach, and prefers a bomber to its escort.
    /// A plane held in a beam counts as lit.
    ///
    /// The lamps are placed in batch mode too, so <see cref="Lit"/> works there. Only a
    /// client builds the visible masts, beams and lights.</summary>
    public class Searchlights : MonoBehaviour
    {
        /// <summary>
        /// Beam length in metres. The same value is used for targeting, the Lit test and the cone
        /// mesh.
        /// </summary>
        public const float Reach    = 1050f;
        public const float HoldAngle = 2.6f;   // beam half-angle, degrees

        class Lamp
        {
            public Transform head;      // the dish assembly that swings
            public Vector3 pos, dir;
            public float phase, lockOn;
            public Damageable target;
            public float scanAt;
        }
        /// <summary>
        /// Static so Lit can be asked without the instance. Emptied whenever it is not night or the
        /// city is gone.
        /// </summary>
        static readonly List<Lamp> lamps = new List<Lamp>();
        static Searchlights inst;

        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (inst != null) return;
            var go = new GameObject("Searchlights");
            DontDestroyOnLoad(go);
            inst = go.AddComponent<Searchlights>();
        }

        /// <summary>Is the plane held in one of the beams right now.</summary>
        public static bool Lit(Damageable d)
        {
            if (d == null || lamps.Count == 0) return false;
            Vector3 p = d.transform.position;
            for (int i = 0; i < lamps.Count; i++)
            {
                Vector3 to = p - lamps[i].pos;
                float range = to.magnitude;
                // The 1 m floor skips a plane sitting on the lamp, where the angle is undefined.
                if (range < Reach && range > 1f && Vector3.Angle(lamps[i].dir, to) < HoldAngle)
                    return true;
            }
            return false;
        }

        static Material beamMat, glowMat;
        static Mesh beamMesh;
        GameObject holder;
        GameObject builtFor;          // the city these were placed on

        void Update()
        {
            if (!Night.On || CityBuilder.Root == null)
            {
                if (holder != null) Clear();
                return;
            }
            // A new city root means the old lamp positions no longer apply.
            if (builtFor != CityBuilder.Root) { Clear(); Build(); }

            float dt = Time.deltaTime, now = Time.time;
            foreach (var lamp in lamps)
            {
                // A slow sweep, with a fresh look for a target twice a second.
                if (now >= lamp.scanAt) { lamp.scanAt = now + 0.5f; lamp.target = MatchManager.RoundOver ? null : Raider(lamp.pos); }
                float yaw  = lamp.phase * 57f + Mathf.Sin(now * 0.21f + lamp.phase) * 75f;
                float elev = 34f + Mathf.Sin(now * 0.33f + lamp.phase * 1.7f) * 22f;
                Vector3 patrol = Quaternion.Euler(0f, yaw, 0f) * (Quaternion.Euler(-(90f - elev), 0f, 0f) * Vector3.forward);
                Vector3 want = patrol;
                bool locked = lamp.target != null && !lamp.target.Dead;
                // Lock builds in about 4.5 s and drops in 2 s, so a beam drifts onto a plane and
                // then lingers.
                lamp.lockOn = Mathf.MoveTowards(lamp.lockOn, locked ? 1f : 0f, dt * (locked ? 0.22f : 0.5f));
                if (locked)
                {
                    Vector3 to = (lamp.target.transform.position - lamp.pos).normalized;
                    // 0.17 is the same minimum elevation Raider demands, about 10 degrees above
                    // the horizon.
                    if (to.y < 0.17f) { to.y = 0.17f; to.Normalize(); }   // keep the beam clear of its own city
                    want = Vector3.Slerp(patrol, to, Mathf.SmoothStep(0f, 1f, lamp.lockOn));
                }
                // Turrets slew, they do not snap: about 31 degrees a second.
                lamp.dir = Vector3.RotateTowards(lamp.dir, want, 0.55f * dt, 0).normalized;
                // Vector3.forward as the up hint avoids a degenerate roll when the beam points
                // straight up.
                if (lamp.head != null) lamp.head.rotation = Quaternion.LookRotation(lamp.dir, Vector3.forward);
            }
        }

        /// <summary>The plane a lamp would lock: the nearest Allied plane above it within reach,
        /// with a bonus for a bomber so that the beam picks IT rather than the fighter
        /// escorting it.</summary>
        static Damageable Raider(Vector3 from)
        {
            Damageable best = null;
            float bestScore = float.MaxValue;
            var all = Damageable.All;
            for (int i = 0; i < all.Count; i++)
            {
                Damageable d = all[i];
                if (d == null || d.Dead || d.kind != TargetKind.Plane || d.team != Team.Allies) continue;
                Vector3 to = d.transform.position - from;
                float range = to.magnitude;
                // Planes lower than about 10 degrees above the lamp are ignored, matching the beam
                // clamp.
                if (range > Reach || to.y < range * 0.17f) continue;
                // Example: a bomber at 1000 m scores 600 and beats a fighter at 650 m.
                float score = range - (EscortDirector.IsBomberPlane(d) ? 400f : 0f);
                if (score < bestScore) { bestScore = score; best = d; }
            }
            return best;
        }

        void Clear()
        {
            lamps.Clear();
            if (holder != null) Destroy(holder);
            holder = null;
            builtFor = null;
        }

        void Build()
        {
            builtFor = CityBuilder.Root;
            holder = new GameObject("Searchlight Lamps");
            // Wide apart, so there are several beams in the sky at once.
            int[,] cells = { {2,0},{8,0},{13,0},{19,0}, {5,3},{10,4},{16,3}, {7,7},{14,7} };
            float cx = -1176f, cz = 617f, step = 112f;
            for (int i = 0; i < cells.GetLength(0); i++)
            {
                float x = cx + cells[i, 0] * step;
                float z = cz + cells[i, 1] * step;
                // Row-0 lamps are pulled 26 m toward -z.
                if (cells[i, 1] == 0) z -= 26f;    // the north border edge
                Vector3 ground = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);
                // Beams start vertical. Phases differ per lamp, so the sweeps do not move in step.
                var lamp = new Lamp { pos = ground + Vector3.up * 4.5f, dir = Vector3.up, phase = i * 1.37f + 0.4f };
                // Batch mode keeps only the positions and directions that Lit and Raider need.
                if (!Application.isBatchMode) lamp.head = MakeLamp(ground, lamp.pos);
                lamps.Add(lamp);
            }
        }

        /// <summary>A mast with a searchlight dish on top, built from primitives in the
        /// wreck material.
        ///
        /// The BEAM is a cone MESH starting at the dish and fading along its length, a child
        /// of the head so it always points where the lamp points. The spot light is for the
        /// light falling ON the city.</summary>
        Transform MakeLamp(Vector3 ground, Vector3 eye)
        {
            var wreckMat = Resources.Load<Material>("FxWreck");
            // Mast: a column under the dish.
            var mast = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Destroy(mast.GetComponent<Collider>());
            mast.name = "Searchlight";
            mast.transform.SetParent(holder.transform, false);
            mast.transform.position = ground + Vector3.up * 1.6f;
            mast.transform.localScale = new Vector3(4.2f, 1.6f, 4.2f);
            if (wreckMat != null) mast.GetComponent<Renderer>().sharedMaterial = wreckMat;

            // Dish: a cylinder on the head, facing along the beam, with the lens in front.
            var head = new GameObject("Head").transform;
            head.SetParent(holder.transform, false);
            head.position = eye;
            var dish = GameObject.CreatePrimitive(PrimitiveType.Cylinder);     // the lens housing
            Destroy(dish.GetComponent<Collider>());
            dish.transform.SetParent(head, false);
            dish.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            dish.transform.localScale = new Vector3(3.6f, 1.2f, 3.6f);
            if (wreckMat != null) dish.GetComponent<Renderer>().sharedMaterial = wreckMat;
            if (glowMat == null)
                glowMat = new Material(Shader.Find("Sprites/Default")) { color = new Color(0.92f, 0.96f, 1f, 1f) };
            var lens = GameObject.CreatePrimitive(PrimitiveType.Cylinder);     // the glowing front face
            Destroy(lens.GetComponent<Collider>());
            lens.transform.SetParent(head, false);
            lens.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            lens.transform.localPosition = new Vector3(0f, 0f, 1.25f);
            lens.transform.localScale = new Vector3(3.2f, 0.05f, 3.2f);
            lens.GetComponent<Renderer>().sharedMaterial = glowMat;

            // The cone: unlit Sprites/Default, queued at 3100 so it draws after the
            // opaque city.
            if (beamMat == null)
            {
                beamMat = new Material(Shader.Find("Sprites/Default"));
                beamMat.color = new Color(0.8f, 0.88f, 1f, 1f);
                beamMat.renderQueue = 3100;
            }
            if (beamMesh == null) beamMesh = BeamMesh();
            var beam = new GameObject("Beam");
            beam.transform.SetParent(head, false);
            // Starts just in front of the lens, which sits at local z 1.25.
            beam.transform.localPosition = new Vector3(0f, 0f, 1.3f);
            beam.AddComponent<MeshFilter>().sharedMesh = beamMesh;
            var mr = beam.AddComponent<MeshRenderer>();
            mr.sharedMaterial = beamMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;

            // The light falling ON the city.
            var go = new GameObject("Light");
            go.transform.SetParent(head, false);
            var light = go.AddComponent<Light>();
            light.type = LightType.Spot;
            light.range = 1150f;
            // 7.7 degrees is about three times the 2.6-degree half-angle, so the pool on the
            // ground is wider than the test cone.
            light.spotAngle = 7.7f;
            light.intensity = 9f;
            light.color = new Color(0.85f, 0.92f, 1f);
            light.shadows = LightShadows.None;
            return head;
        }

        /// <summary>A cone 1.5 m in radius at the dish, widening at the hold angle over
        /// <see cref="Reach"/>, pointing at local +Z. Vertex alpha is the shape - faint at the
        /// dish and gone at the far end, with pow(.,0.7) rather than linear - so the material
        /// needs no uniforms at all.</summary>
        static Mesh BeamMesh()
        {
            const int Segments = 18, Rings = 6;
            float half = HoldAngle * Mathf.Deg2Rad;
            // Example: 1.5 + tan(2.6°)·1050 ≈ 49 m radius at the far end.
            float outer = 1.5f + Mathf.Tan(half) * Reach;
            var verts = new List<Vector3>();
            var colors = new List<Color>();
            var tris = new List<int>();
            for (int r = 0; r <= Rings; r++)
            {
                float t = (float)r / Rings;
                float z = Reach * t;
                float rad = Mathf.Lerp(1.5f, outer, t);
                float a = Mathf.Lerp(0.2f, 0f, Mathf.Pow(t, 0.7f));
                for (int s = 0; s <= Segments; s++)
                {
                    float u = (float)s / Segments * Mathf.PI * 2f;
                    verts.Add(new Vector3(Mathf.Cos(u) * rad, Mathf.Sin(u) * rad, z));
                    colors.Add(new Color(1, 1, 1, a));
                }
            }
            for (int r = 0; r < Rings; r++)
                for (int s = 0; s < Segments; s++)
                {
                    // a and b sit on ring r, c and dd on ring r+1, two triangles per quad.
                    int a = r * (Segments + 1) + s, b = a + 1, c = a + Segments + 1, dd = c + 1;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(dd);
                }
            var mesh = new Mesh { name = "Searchlight Beam" };
            mesh.SetVertices(verts);
            mesh.SetColors(colors);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

    }
}
