using System;
using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// ROUTES DE CAMION. Trois chemins de terre battue, un par couloir, tracés de la bouche
    /// alliée à la bouche centrale le long de BattleRoad, avec une grotte de gravats devant
    /// chaque bouche. La bouche est la ligne où le gameplay finit (RoadGaps s'en sert aussi).
    /// </summary>
    public class RoadScenery : MonoBehaviour
    {
        static RoadScenery inst;
        GameObject root;
        static bool traffic;
        static Material roadMat;
        static Material darkMat;

        /// <summary>Mode trafic courant (camions sur les routes).</summary>
        public static bool Traffic
        {
            get => traffic;
            set => traffic = value;
        }

        /// <summary>Bouche de la route côté d'une équipe : en mode trafic, points fixes ;
        /// sinon 90 m en retrait de la tranchée de l'équipe.</summary>
        public static float MouthZ(Team t, bool trafficMode)
        {
            float sign = t == Team.Allies ? 1f : -1f;
            // In traffic mode the Allies use the south point and the Central side the north point,
            // whatever the trench positions.
            if (trafficMode) return sign > 0f ? TransportBot.TrafficSouthZ : TransportBot.TrafficNorthZ;
            var cat = BattleCatalog.I;
            // Without a catalog, fixed trench positions are used. Example: Allies trench -320
            // gives a mouth at -320 - 90 = -410.
            float trenchZ = cat != null ? cat.TrenchZ(t) : t == Team.Allies ? -320f : 320f;
            return trenchZ - sign * 90f;
        }

        /// <summary>Point 11 m derrière la bouche, côté de l'équipe.</summary>
        public static float InsideZ(Team t, bool trafficMode)
            => MouthZ(t, trafficMode) - (t == Team.Allies ? 1f : -1f) * 11f;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (inst != null) return;
            var go = new GameObject("Roads");
            DontDestroyOnLoad(go);
            inst = go.AddComponent<RoadScenery>();
            // on reconstruit quand les routes changent
            BattleRoad.Changed += () => Rebuild(Traffic);
        }

        static int builtSeed = -1;
        static bool builtTraffic;

        /// <summary>Applique les portes puis reconstruit le rendu des routes si la graine ou
        /// le mode ont changé.</summary>
        public static void Rebuild(bool trafficMode)
        {
            traffic = trafficMode;
            if (BattleCatalog.I != null)
            {
                CoverRaiser.Ensure();
                // Gaps are applied even in batch mode, so collisions match the roads without any
                // visuals.
                RoadGaps.Apply(traffic); // les morceaux de mur sur les routes s'ouvrent
            }
            if (inst == null || Application.isBatchMode || BattleCatalog.I == null) return;
            // Rebuilds only for a new seed or mode, or when no scenery exists yet.
            if (inst.root != null && builtSeed == BattleRoad.Seed && builtTraffic == traffic) return;
            builtSeed = BattleRoad.Seed;
            builtTraffic = traffic;
            inst.Build();
        }

        void Build()
        {
            if (root != null)
            {
                // Destroy takes effect at the end of the frame. The rename keeps the dying root
                // apart from the new one until then.
                root.name = "RoadScenery (old)";
                Destroy(root);
            }
            if (BattleCatalog.I == null) return;
            root = new GameObject("RoadScenery");
            root.transform.SetParent(transform, false);
            // Derived from the road seed so the same roads always get the same cave rocks. The
            // caves draw from one rng in order, so reordering the calls changes every rock.
            var rng = new System.Random(BattleRoad.Seed ^ unchecked((int)0x5BD1E995));
            float zA = MouthZ(Team.Allies, traffic), zC = MouthZ(Team.Central, traffic);
            var mat = RoadMaterial();
            for (int road = 0; road < BattleRoad.Count; road++)
            {
                // The ribbon runs 12 m past each mouth. This assumes the Allies mouth lies at
                // lower z than the Central one.
                BuildRibbon(road, zA - 12f, zC + 12f, mat);
                BuildCave(road, Team.Allies, zA, rng);
                BuildCave(road, Team.Central, zC, rng);
            }
            // Rebuilt scenery may change what counts as an obstacle.
            ObstacleMap.Invalidate();
        }

        static Color RoadColor()
        {
            var c = new Color(0.62f, 0.5f, 0.38f, 1f);
            if (!Night.On) return c;
            return new Color(c.r * Night.RoadTint.r, c.g * Night.RoadTint.g, c.b * Night.RoadTint.b, 1f);
        }

        /// <summary>Reteinte la route selon le mode nuit.</summary>
        public static void ApplyNight()
        {
            if (roadMat != null) roadMat.color = RoadColor();
        }

        static Material RoadMaterial()
        {
            if (roadMat != null) return roadMat;
            roadMat = new Material(Shader.Find("Sprites/Default"))
            {
                mainTexture = Resources.Load<Texture2D>("RoadMud"),
                color = RoadColor()
            };
            // Above the cave backs at 2000, so the road draws after opaque geometry.
            roadMat.renderQueue = 2460;
            return roadMat;
        }

        void BuildRibbon(int road, float z0, float z1, Material mat)
        {
            // un rang de 4 sommets tous les 7 mètres en z
            int n = Mathf.CeilToInt((z1 - z0) / 7f) + 1;
            var verts = new Vector3[n * 4];
            var cols = new Color[n * 4];
            var uvs = new Vector2[n * 4];
            var tris = new List<int>();
            for (int k = 0; k < n; k++)
            {
                float z = Mathf.Min(z0 + k * 7f, z1);
                float x = BattleRoad.X(road, z);
                // 4 sommets en travers, bords en fondu, v des UV liée à z (pas d'étirement)
                Vector2 fwd = new Vector2(BattleRoad.X(road, z + 2f) - BattleRoad.X(road, z - 2f), 4f).normalized;
                // Perpendicular to fwd in the ground plane, so the offsets run across the road
                // even on bends.
                Vector2 right = new Vector2(fwd.y, -fwd.x);
                // Full colour inside ±4.6 m, then vertex alpha fades to 0 at ±8.5 m.
                float[] offs = { -8.5f, -4.6f, 4.6f, 8.5f };
                float[] alpha = { 0f, 1f, 1f, 0f };
                for (int j = 0; j < 4; j++)
                {
                    float px = x + right.x * offs[j], pz = z + right.y * offs[j];
                    verts[k * 4 + j] = new Vector3(px,
                        BattleCatalog.TerrainHeight(px, pz) + 0.14f, pz);
                    cols[k * 4 + j] = new Color(1, 1, 1, alpha[j]);
                    // v is world z over 14, so the texture repeats every 14 m, including across
                    // the shorter clamped last row.
                    uvs[k * 4 + j] = new Vector2(j / 3f, z / 14f);
                }
                if (k == 0) continue;
                for (int j = 0; j < 3; j++)
                {
                    int a = (k - 1) * 4 + j, b = a + 1, c = k * 4 + j, d = c + 1;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(d);
                }
            }
            var mesh = new Mesh { name = "Road" + road, indexFormat =
                UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.vertices = verts;
            mesh.colors = cols;
            mesh.uv = uvs;
            mesh.triangles = tris.ToArray();
            mesh.RecalculateBounds();
            var go = new GameObject("Road" + road);
            go.transform.SetParent(root.transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
        }

        static BattleCatalog Catalog() => BattleCatalog.I;

        // Grotte de gravats devant la bouche : fond sombre + rochers.
        void BuildCave(int road, Team t, float mouthZ, System.Random rng)
        {
            float sign = t == Team.Allies ? 1f : -1f;
            float mx = BattleRoad.X(road, mouthZ);
            // Road tangent at the mouth, pointing toward the team's own side (+z for the Allies,
            // -z for Central).
            var fwd = new Vector3(BattleRoad.X(road, mouthZ + sign * 4f) - mx, 0f,
                sign * 4f).normalized;
            var right = Vector3.Cross(Vector3.up, fwd);
            var basePos = new Vector3(mx, BattleCatalog.TerrainHeight(mx, mouthZ), mouthZ);
            var cave = new GameObject("Cave" + road + t);
            cave.transform.SetParent(root.transform, false);
            cave.transform.SetPositionAndRotation(basePos, Quaternion.LookRotation(fwd));
            // le fond sombre de la grotte
            if (darkMat == null)
            {
                darkMat = new Material(Shader.Find("Sprites/Default"))
                {
                    color = new Color(0.02f, 0.02f, 0.025f, 1f)
                };
                darkMat.renderQueue = 2000;
            }
            var back = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The dark back is visual only. No collider is left to block movement.
            UnityEngine.Object.Destroy(back.GetComponent<Collider>());
            back.transform.SetParent(cave.transform, false);
            back.transform.localScale = new Vector3(18f, 10f, 19f);
            back.transform.localPosition = new Vector3(0f, 4.6f, -9.6f);
            back.GetComponent<Renderer>().sharedMaterial = darkMat;
            var rocks = Catalog().caveRocks;
            // Without catalog rocks, the cave is only the dark back.
            if (rocks == null || rocks.Length == 0) return;
            // deux piliers sur les côtés, un dais au centre, puis le fond
            Rock(cave, rocks, rng, new Vector3(-12.5f, 0f, -5f), 12f, 180f);
            Rock(cave, rocks, rng, new Vector3(12.5f, 0f, -5f), 12f, 180f);
            Rock(cave, rocks, rng, new Vector3(0f, 9.5f, -5f), 8f, 17f, true);
            Rock(cave, rocks, rng, new Vector3(-3f, 0f, -15f), 15f, 180f);
            Rock(cave, rocks, rng, new Vector3(5f, 0f, -16f), 13f, 180f);
            Rock(cave, rocks, rng, new Vector3(0f, 6f, -12f), 10f, 180f);
        }

        /// <summary>Un morceau de roche à la taille voulue. wide : la taille s'entend à la
        /// LARGEUR (dais) et non à la hauteur.</summary>
        void Rock(GameObject holder, GameObject[] rocks, System.Random rng,
            Vector3 local, float size, float yawRange, bool wide = false)
        {
            // One rng draw for the prefab and one for the yaw. Each Rock call consumes exactly two
            // values whenever the pick is non-null.
            var src = rocks[rng.Next(rocks.Length)];
            if (src == null) return;
            var go = UnityEngine.Object.Instantiate(src, holder.transform);
            go.transform.localRotation = Quaternion.Euler(0f,
                (float)rng.NextDouble() * yawRange * 2f - yawRange, 0f);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            Bounds b = default;
            bool first = true;
            foreach (var r in go.GetComponentsInChildren<Renderer>())
            {
                if (first) { b = r.bounds; first = false; }
                else b.Encapsulate(r.bounds);
            }
            // A prefab without renderers cannot be measured and is dropped.
            if (first) { UnityEngine.Object.Destroy(go); return; }
            float measure = wide ? b.size.x : b.size.y;
            // Measured at scale 1 after the yaw, so width uses the rotated x extent. The 0.1 floor
            // avoids dividing by a near-zero size.
            float scale = size / Mathf.Max(0.1f, measure);
            go.transform.localScale = Vector3.one * scale;
            b = default;
            first = true;
            foreach (var r in go.GetComponentsInChildren<Renderer>())
            {
                if (first) { b = r.bounds; first = false; }
                else b.Encapsulate(r.bounds);
            }
            Vector3 want = holder.transform.TransformPoint(local);
            float floor = BattleCatalog.TerrainHeight(want.x, want.z);
            // Centres the rock's bounds on the wanted spot in x and z. The pivot position itself
            // does not matter.
            go.transform.position += new Vector3(want.x - b.center.x, 0f, want.z - b.center.z);
            // local.y > 0,1 : hauteur au-dessus de la bouche ; sinon enfoncé de 0,6 m sous le sol
            go.transform.position += Vector3.up *
                ((local.y > 0.1f ? holder.transform.position.y + local.y : floor - 0.6f) - b.min.y);
            foreach (var t in go.GetComponentsInChildren<Transform>())
                t.gameObject.layer = 29;
        }
    }
}
