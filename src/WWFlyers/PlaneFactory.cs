using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Builds flyable planes from the PlaneDef list. Keeps each aircraft's own
    /// geometry as the visual mesh (so every variant looks right), and derives
    /// flight + gunnery characteristics from it.
    /// </summary>
    public static class PlaneFactory
    {
        // scales the catalogue's top speeds down to game pace
        public const float SpeedScale = 0.82f;
        /// <summary>Fighters soak what real ones would shrug off in seconds.</summary>
        public const float HealthScale = 2f;

        /// <summary>One wing-tip jet trail material, shared by every jet.</summary>
        static Material trailMat;

        /// <summary>
        /// Builds a LIVE plane: art, collider, health, networking tag, flight, guns and bombs.
        /// </summary>
        public static GameObject Build(PlaneDef def, Team team, string pilotName, bool human, Vector3 pos, Quaternion rot, int skin = -1)
        {
            var root = new GameObject((human ? "Player " : "Bot ") + def.name);
            root.transform.SetPositionAndRotation(pos, rot);

            // A negative skin means the def's default. The same resolution feeds Matte,
            // AirshipMarker and the PlaneTag, so every client builds the same look.
            var art = Object.Instantiate(def.PrefabFor(skin < 0 ? def.skin : skin), root.transform);
            art.transform.localPosition = Vector3.zero;
            art.transform.localRotation = Quaternion.Euler(def.modelEuler);

            // pivots differ wildly between aircraft - centre the art on the root
            var lb = UnitFactory.LocalBounds(art, root.transform);
            // The centre is moved to the root origin. The bounds are then measured again, because
            // the collider, crash radius, muzzles, drop point and turrets all use the centred box.
            art.transform.localPosition = -lb.center;
            lb = UnitFactory.LocalBounds(art, root.transform);

            Matte(art, skin < 0 ? def.skin : skin);
            AddProps(art, def.airship);

            root.AddComponent<AirshipMarker>().Init(art.transform, def, skin < 0 ? def.skin : skin);

            var col = root.AddComponent<BoxCollider>();
            col.size = lb.size * 0.8f;
            col.center = lb.center;

            var hp = root.AddComponent<Damageable>();
            hp.team = team;
            hp.kind = TargetKind.Plane;
            hp.maxHealth = def.health * HealthScale;
            hp.scoreValue = 100;
            hp.displayName = pilotName;
            hp.destroyDelay = 0f;
            WWFlyers.Net.NetEntities.Assign(hp);
            // which type/skin to build on every client
            var tag = root.AddComponent<WWFlyers.Net.PlaneTag>();
            // Falls back to index 0 when there is no catalogue.
            tag.def = PlaneCatalog.I != null ? PlaneCatalog.I.IndexOf(def) : 0;
            tag.skin = skin < 0 ? def.skin : skin;
            root.AddComponent<DamageSmoke>();

            var owner = root.AddComponent<Owner>();
            owner.team = team;
            owner.playerName = pilotName;
            owner.isHuman = human;

            var pc = root.AddComponent<PlaneController>();
            pc.maxSpeed = def.maxSpeed * SpeedScale;
            // Agility scales only pitch and roll. Example: agility 1.2 on a bot gives a pitch rate
            // of 24 × 1.2 × 0.85 ≈ 24.5 deg/s.
            pc.pitchRate *= def.agility;
            pc.rollRate *= def.agility;
            if (!human)
            {
                // bots fly a little weaker than a player pilot
                pc.pitchRate *= 0.85f;
                pc.rollRate *= 0.8f;
                pc.bankTurnRate *= 0.85f;
                // Example: a def top speed of 100 becomes 82, and 77.9 for a bot.
                pc.maxSpeed *= 0.95f;
            }
            // Half the model height, with a floor of 1.2 m.
            pc.crashRadius = Mathf.Max(1.2f, lb.size.y * 0.5f);

            var guns = root.AddComponent<PlaneGuns>();
            float noseZ = lb.max.z + 0.9f;                  // just ahead of the spinner
            // Each muzzle sits 7% of the span off centre: a 12 m span gives ±0.84 m.
            float half = lb.size.x * 0.07f;
            guns.muzzles = new[]
            {
                new Vector3(-half, lb.center.y + 0.35f, noseZ),
                new Vector3(half, lb.center.y + 0.35f, noseZ),
            };
            // This is set before the P-38 multiplier, so a bot P-38 deals 12 × 1.25 = 15.
            if (!human) guns.damage = 12f;
            if (def.name.StartsWith("P-38"))
            {
                guns.fireRate *= 1.35f;                     // four .50s in the real thing
                guns.damage *= 1.25f;
            }

            var bay = root.AddComponent<BombBay>();
            bay.bombs = bay.max = def.bombs;
            if (def.airship) root.AddComponent<BomberTurrets>().SetupAirship(art, lb);
            else if (def.bombs >= 8) root.AddComponent<BomberTurrets>().Setup(art, lb);
            // The drop point is 0.15 m above the belly, at the bounds' mid-length.
            bay.dropPoint = new Vector3(0f, lb.min.y + 0.15f, lb.center.z);

            return root;
        }

        /// <summary>
        /// The aircraft model only - no flight, no collider, no Damageable, no guns.
        /// For showcases (menus, hangars) where live planes would mean controllers
        /// and guns for what are just pictures.
        /// </summary>
        public static GameObject BuildArt(PlaneDef def, int skin)
        {
            var root = new GameObject("Art " + def.name);
            var art = Object.Instantiate(def.PrefabFor(skin), root.transform);
            art.transform.localPosition = Vector3.zero;
            art.transform.localRotation = Quaternion.Euler(def.modelEuler);
            var lb = UnitFactory.LocalBounds(art, root.transform);
            // Unlike Build, nothing here uses the bounds again, so they are not measured a second
            // time.
            art.transform.localPosition = -lb.center;      // pivot at the geometric centre
            Matte(art, skin);
            AddProps(art, def.airship);
            root.AddComponent<AirshipMarker>().Init(art.transform, def, skin);   // see Build()
            return root;
        }

        /// <summary>
        /// A hittable, smoking ART build - flies nowhere, but takes hits like a parked plane.
        /// </summary>
        public static GameObject BuildPuppet(PlaneDef def, Team team, int skin, string pilotName)
        {
            var go = BuildArt(def, skin);
            go.name = "Puppet " + def.name;
            // A puppet gets no network id, Owner, score value or PlaneTag. It is only a local
            // target.
            var hp = go.AddComponent<Damageable>();
            hp.team = team;
            hp.kind = TargetKind.Plane;
            hp.maxHealth = def.health * HealthScale;
            hp.displayName = pilotName;
            go.AddComponent<DamageSmoke>();
            return go;
        }

        // every prop the art carries spins: renderers named "propeller..." (or "rotor..."
        // on airships); wheel bundles roll; jets get wingtip trails
        static void AddProps(GameObject art, bool airship = false)
        {
            if (airship)
            {
                foreach (var m in art.GetComponentsInChildren<MeshRenderer>())
                    if (m.name.IndexOf("rotor", System.StringComparison.OrdinalIgnoreCase) >= 0
                        && m.GetComponent<PropSpinner>() == null)
                        m.gameObject.AddComponent<PropSpinner>();
                // Airships stop here: they get no prop fallbacks, wheels or jet trails.
                return;
            }
            bool anyPropRenderer = false;
            foreach (var m in art.GetComponentsInChildren<MeshRenderer>())
            {
                if (m.name.IndexOf("propeller", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    anyPropRenderer = true;
                    if (m.GetComponent<PropSpinner>() == null)
                        m.gameObject.AddComponent<PropSpinner>();
                }
            }
            // no prop renderers: spin the props' bone pivots if there are any,
            // otherwise cut the baked props out of the mesh
            if (!anyPropRenderer && !SpinBonePropellers(art)) SplitBakedProp(art);

            // the wheel bundle: one mesh, spinning the whole renderer rolls the wheels together
            foreach (var m in art.GetComponentsInChildren<MeshRenderer>())
            {
                if (m.name.EndsWith("Wheels_yup") && m.GetComponent<WheelSpinner>() == null)
                    m.gameObject.AddComponent<WheelSpinner>();
            }
            // This is keyed on the art's name prefix, which the instance keeps after Instantiate
            // appends "(Clone)".
            if (art.name.StartsWith("me_162")) AddJetTrails(art);
        }

        /// <summary>Wingtip exhaust for the jets: two TrailRenderers on a shared
        /// material, parented to the art's first renderer.</summary>
        static void AddJetTrails(GameObject art)
        {
            var r = art.GetComponentInChildren<MeshRenderer>();
            if (r == null) return;
            // The material is created on first use and then reused for the rest of the run.
            if (trailMat == null)
                trailMat = new Material(Shader.Find("Sprites/Default"));
            for (int sign = -1; sign <= 1; sign += 2)
            {
                var go = new GameObject("JetTrail");
                go.transform.SetParent(r.transform, false);
                go.transform.localPosition = new Vector3(0.0225f * sign, 0.012f, -0.011f);
                var tr = go.AddComponent<TrailRenderer>();
                tr.sharedMaterial = trailMat;
                // Each trail lives 0.9 s, widens from 0.18 to 0.7, and fades from half alpha to
                // clear.
                tr.time = 0.9f;                       // a vapour trail that lingers behind
                tr.minVertexDistance = 0.2f;
                tr.startWidth = 0.18f;
                tr.endWidth = 0.7f;
                tr.startColor = new Color(1f, 1f, 1f, 0.5f);
                tr.endColor = new Color(1f, 1f, 1f, 0f);
            }
        }

        /// <summary>Props carried as bone pivots with no renderer get a BoneSpinner.
        /// Returns whether any turned up.</summary>
        static bool SpinBonePropellers(GameObject art)
        {
            bool any = false;
            foreach (var t in art.GetComponentsInChildren<Transform>())
            {
                if (t.name.IndexOf("propeller", System.StringComparison.OrdinalIgnoreCase) < 0) continue;
                if (t.GetComponent<Renderer>() != null) continue;     // prop meshes take a PropSpinner instead
                if (t.GetComponent<BoneSpinner>() == null) t.gameObject.AddComponent<BoneSpinner>();
                any = true;
            }
            return any;
        }

        /// <summary>Per source mesh: the cut of its baked props (null when it can't be cut).
        /// The small connected parts move to their own spinning child renderer, the
        /// rest stays.</summary>
        static readonly Dictionary<Mesh, (Mesh rest, Mesh props, Vector3 hub)?> SplitCache
            = new Dictionary<Mesh, (Mesh, Mesh, Vector3)?>();

        static void SplitBakedProp(GameObject art)
        {
            var r = art.GetComponentInChildren<MeshRenderer>();
            var mf = r != null ? r.GetComponent<MeshFilter>() : null;
            // Only the first MeshRenderer is cut. Reading vertices needs a readable mesh, so
            // anything else leaves the art as it is.
            if (mf == null || mf.sharedMesh == null || !mf.sharedMesh.isReadable) return;
            Mesh src = mf.sharedMesh;
            // A cached cut counts only while both meshes still exist; a destroyed mesh compares
            // equal to null here, so the source is split again.
            if (!SplitCache.TryGetValue(src, out var cut) || cut == null || cut.Value.rest == null || cut.Value.props == null)  // destroyed by an earlier build of this model
                SplitCache[src] = cut = Split(src);    // also caches the impossible verdict
            if (cut == null) return;
            // This swaps the mesh on this instance only. The source asset stays intact and can be
            // cut again for the next build.
            mf.sharedMesh = cut.Value.rest;            // what was left
            var props = new GameObject("Propeller");
            props.transform.SetParent(r.transform, false);
            props.AddComponent<MeshFilter>().sharedMesh = cut.Value.props;
            // The same materials are used so the props sample the same texture atlas with their
            // original UVs.
            props.AddComponent<MeshRenderer>().sharedMaterials = r.sharedMaterials;  // same texture atlas
            props.AddComponent<PropSpinner>().hub = cut.Value.hub;
        }

        static (Mesh rest, Mesh props, Vector3 hub)? Split(Mesh src)
        {
            var v = src.vertices; var tris = src.triangles; var nrm = src.normals; var uv = src.uv;
            // The tolerance is 0.01% of the bounds diagonal: a 10 m model welds within 1 mm. A
            // zero-size mesh gives 0, and no cut is made.
            float weld = src.bounds.size.magnitude * 0.0001f;     // vertices this close are welded together
            if (weld <= 0f) return null;
            var ids = new Dictionary<Vector3Int, int>();
            var uf = new int[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Positions are snapped to a grid of weld-sized cells. Vertices in the same cell
                // share one id.
                var key = Vector3Int.RoundToInt(v[i] / weld);
                if (!ids.TryGetValue(key, out int id)) { id = ids.Count; ids[key] = id; }
                uf[i] = id;
            }
            var parent = new int[ids.Count];
            for (int i = 0; i < parent.Length; i++) parent[i] = i;
            // Union-find with path halving over welded vertex ids, not raw vertices, so seams
            // split for normals or UVs still join.
            int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
            for (int i = 0; i < tris.Length; i += 3)
            {
                int a = Find(uf[tris[i]]), b = Find(uf[tris[i + 1]]), c = Find(uf[tris[i + 2]]);
                // Each triangle merges the groups of its three corners, so every connected piece
                // ends up with one root.
                parent[Find(b)] = a; parent[Find(c)] = Find(a);
            }
            var boxes = new Dictionary<int, Bounds>();
            for (int i = 0; i < v.Length; i++)
            {
                int r = Find(uf[i]);
                if (boxes.TryGetValue(r, out var b)) { b.Encapsulate(v[i]); boxes[r] = b; }
                else boxes[r] = new Bounds(v[i], Vector3.zero);
            }
            if (boxes.Count < 2) return null;    // fused back together - not a split model
            // The discs are the small pieces: under a quarter of the largest part's size.
            float body = 0f;
            foreach (var b in boxes.Values) body = Mathf.Max(body, Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z)));
            var spin = new HashSet<int>();
            foreach (var kv in boxes)
                if (Mathf.Max(kv.Value.size.x, Mathf.Max(kv.Value.size.y, kv.Value.size.z)) < body * 0.25f)
                    spin.Add(kv.Key);
            // No small piece, or only small pieces, means there is nothing to tell apart, so no
            // cut is made.
            if (spin.Count == 0 || spin.Count == boxes.Count) return null;
            var restTris = new List<int>(); var propTris = new List<int>();
            for (int i = 0; i < tris.Length; i += 3)
            {
                (spin.Contains(Find(uf[tris[i]])) ? propTris : restTris).Add(tris[i]);
                (spin.Contains(Find(uf[tris[i]])) ? propTris : restTris).Add(tris[i + 1]);
                (spin.Contains(Find(uf[tris[i]])) ? propTris : restTris).Add(tris[i + 2]);
            }
            // the spin pivot sits at the average centre of the discs
            Vector3 hub = Vector3.zero;
            // The hub is in the source mesh's local space: the mean of the small pieces' box
            // centres.
            foreach (int k in spin) hub += boxes[k].center;
            hub /= spin.Count;
            return (Subset(src, v, nrm, uv, restTris), Subset(src, v, nrm, uv, propTris), hub);
        }

        static Mesh Subset(Mesh src, Vector3[] v, Vector3[] n, Vector2[] uv, List<int> tris)
        {
            var map = new Dictionary<int, int>();
            var nv = new List<Vector3>(); var nn = new List<Vector3>(); var nu = new List<Vector2>();
            var nt = new int[tris.Count];
            for (int i = 0; i < tris.Count; i++)
            {
                int old = tris[i];
                if (!map.TryGetValue(old, out int id))
                {
                    id = nv.Count; map[old] = id;
                    nv.Add(v[old]);
                    // Normals and UVs are copied only when the source has one per vertex.
                    // Otherwise normals are recalculated, and UVs are left unset.
                    if (n.Length == v.Length) nn.Add(n[old]);
                    if (uv.Length == v.Length) nu.Add(uv[old]);
                }
                nt[i] = id;
            }
            // DontUnloadUnusedAsset keeps the cached meshes from being freed by an unused-asset
            // sweep while no live plane uses them.
            var m = new Mesh { name = src.name + "_part", hideFlags = HideFlags.DontUnloadUnusedAsset };
            m.SetVertices(nv);
            if (nn.Count == nv.Count) m.SetNormals(nn);
            if (nu.Count == nv.Count) m.SetUVs(0, nu);
            // Every triangle goes into submesh 0, whatever submeshes the source had.
            m.SetTriangles(nt, 0);
            m.RecalculateBounds();
            if (nn.Count != nv.Count) m.RecalculateNormals();
            return m;
        }

        /// <summary>Clears the specular map and sets a dim specular colour and low
        /// gloss so the artwork reads matte; skin 1 swaps each albedo for its alt
        /// texture.</summary>
        static void Matte(GameObject art, int skin)
        {
            foreach (var r in art.GetComponentsInChildren<Renderer>())
            {
                // Renderer.materials returns per-renderer copies, so these edits leave the shared
                // assets alone. The array must be assigned back.
                var mats = r.materials;
                foreach (var m in mats)
                {
                    if (m.HasProperty("_SpecGlossMap")) m.SetTexture("_SpecGlossMap", null);
                    m.DisableKeyword("_SPECGLOSSMAP");
                    if (m.HasProperty("_SpecColor")) m.SetColor("_SpecColor", new Color(0.08f, 0.08f, 0.08f));
                    if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.15f);
                    // Only skin 1 swaps textures. An albedo with no alt keeps its own texture.
                    if (skin == 1 && m.mainTexture != null
                        && PlaneCatalog.I != null && PlaneCatalog.I.altSkins != null)
                    {
                        var alt = PlaneCatalog.I.FindAlt(m.mainTexture.name);
                        if (alt != null) m.mainTexture = alt;
                    }
                }
                r.materials = mats;
            }
        }
    }
}
