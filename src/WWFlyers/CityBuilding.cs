/*
 * Builds a seeded grid city of roads, blocks, buildings, props and anti-aircraft sites, and tracks
 * its buildings as they are damaged, crushed or collapsed. CityBuilder.Build clears the old city,
 * lays out 21 by 8 blocks, fills each block's 3 by 3 cells through FillBlock and records GunSites.
 * Each building made by Building gets a BoxCollider, a Damageable and a CityBuilding, and the
 * CityBuilding registers itself in the static All list while enabled. CrushAt and CollapseAt
 * search All for buildings near a point. Collapse hides the model, places rubble and spawns fires,
 * with long-lived fires capped through the shared fx list. CityCuller shortens the cull distance
 * for city buildings when the camera flies low.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Attached by CityBuilder.Building. art is the model child that Collapse hides, and box is the
    /// hit volume that OnKilled and Collapse switch off.
    /// </summary>
    public class CityBuilding : MonoBehaviour
    {
        public GameObject art;
        public BoxCollider box;
        public float yaw;
        /// <summary>
        /// Sequential build number from CityBuilder, used to choose a rubble model by modulo.
        /// </summary>
        public int index;
        /// <summary>
        /// Set only by Collapse. CollapseAt and CrushAt skip any building that has it set.
        /// </summary>
        public bool collapsed;
        public float scale = 1f;
        /// <summary>
        /// Registry kept up to date by OnEnable and OnDisable, so it holds only enabled buildings.
        /// </summary>
        public static readonly List<CityBuilding> All = new List<CityBuilding>();
        /// <summary>
        /// Fire and smoke objects from collapses that count against the effect budget.
        /// CityBuilder.ClearFires destroys them.
        /// </summary>
        internal static readonly List<GameObject> fx = new List<GameObject>();
        void OnEnable() { All.Add(this); }
        void OnDisable() { All.Remove(this); }
        public float DistanceTo(Vector3 p)
        {
            // With an enabled box, the distance is measured to the nearest surface point, so a
            // large building counts as close near its walls. Otherwise it falls back to the pivot.
            if (box != null && box.enabled) return Vector3.Distance(p, box.ClosestPoint(p));
            return Vector3.Distance(p, transform.position);
        }
        /// <summary>
        /// Hooked to Damageable.Killed in Building. Disabling the box takes the building out of
        /// CrushAt and out of surface distance.
        /// </summary>
        public void OnKilled()
        {
            if (box != null) box.enabled = false;
            CityBuilder.Destroyed++;
        }
        public static void CollapseAt(Vector3 pos)
        {
            CityBuilding best = null;
            // 676 is 26 squared, so only buildings whose pivot lies within 26 units horizontally
            // are candidates, and the nearest of them collapses. Nothing happens if none is that
            // close.
            float bd = 676f;
            foreach (CityBuilding cb in All)
            {
                if (cb == null || cb.collapsed) continue;
                Vector3 d = cb.transform.position - pos;
                d.y = 0f;
                float s = d.sqrMagnitude;
                if (s < bd) { bd = s; best = cb; }
            }
            if (best != null) best.Collapse();
        }
        public static int CrushAt(Vector3 at, float r, Owner by = null)
        {
            // Returns 0 once the round is over, so wrecks no longer flatten anything.
            if (All.Count == 0 || MatchManager.RoundOver) return 0;
            int n = 0;
            // Iterates a copy, so anything that Hit sets off which adds to or removes from All
            // cannot break the loop.
            foreach (CityBuilding cb in new List<CityBuilding>(All))
            {
                if (cb == null || cb.collapsed) continue;
                if (cb.box == null || !cb.box.enabled) continue;
                Vector3 p = cb.transform.position;
                float dx = p.x - at.x, dz = p.z - at.z;
                // Cheap horizontal pivot test with 40 units of slack for building size, done
                // before the exact box distance check.
                if (dx * dx + dz * dz > (r + 40f) * (r + 40f)) continue;
                // Lifts the test point to at least 1.5 above the building's pivot, so an impact at
                // or below ground level still measures to the box from above.
                Vector3 climb = new Vector3(at.x, Mathf.Max(at.y, p.y) + 1.5f, at.z);
                if (cb.DistanceTo(climb) > r) continue;
                Damageable d = cb.GetComponent<Damageable>();
                if (d != null && !d.Dead)
                {
                    // Only buildings still alive before the hit count toward n.
                    d.Hit(99999f, by, "CRASH");
                    n++;
                }
            }
            if (n > 0 && Application.isBatchMode)
                Debug.Log("[crash] a wreck came down at " + Mathf.RoundToInt(at.x) + "," + Mathf.RoundToInt(at.z) + " and flattened " + n + " building" + (n == 1 ? "" : "s"));
            return n;
        }
        static int LiveFx()
        {
            // Drops entries whose objects have already been destroyed, so the count reflects
            // effects still in the scene.
            fx.RemoveAll(g => g == null);
            return fx.Count;
        }
        public void Collapse()
        {
            // The guard makes Collapse take effect once, however many times CollapseAt or other
            // callers reach it.
            if (collapsed) return;
            collapsed = true;
            if (box != null) box.enabled = false;
            // Hides the renderers rather than destroying the model, so the host and its Damageable
            // remain in place.
            foreach (Renderer r in art.GetComponentsInChildren<Renderer>()) r.enabled = false;
            EscortCatalog cat = EscortCatalog.I;
            FxLibrary fx = FxLibrary.I;
            Vector3 pos = transform.position;
            // In batch mode no rubble or effects are made, so a collapse only sets the flag and
            // disables the box.
            if (cat != null && cat.rubble != null && cat.rubble.Length > 0 && !Application.isBatchMode)
            {
                // Example: building 7 with 3 rubble piles uses pile 1.
                var pile = cat.rubble[index % cat.rubble.Length];
                if (pile != null) CityBuilder.PlaceModel(pile, pos, yaw, Vector3.one * Mathf.Max(1.4f, scale), transform, "Rubble", 0f);
            }
            if (fx == null || Application.isBatchMode) return;
            // Effect size factor. Scale 1.85 gives k of 1.85, scale 1 is raised to 1.4 and scale
            // 3.5 is cut to 3.
            float k = Mathf.Clamp(scale, 1.4f, 3f);
            FxLibrary.Spawn(fx.explosionBig, pos + Vector3.up * 6f * k * 0.5f, 9f, 6.5f * k);
            FxLibrary.BigBlast(pos + Vector3.up * 2f, 4.5f * k);
            FxLibrary.Spawn(fx.explosionNapalm, pos + Vector3.up * 2f, 11f, 4.5f * k);
            FxLibrary.PlayBuildingBoom(null, pos, 0.9f, false);
            // With fewer than 90 tracked effects alive, fire and smoke get the long values 240 and
            // 270 and are added to fx. Beyond that they get 8 and 10 and stay untracked, so the
            // list stays at about 92 or fewer.
            bool budget = LiveFx() < 90;
            var fire = FxLibrary.Spawn(fx.fireLoop, pos + Vector3.up * 4f, budget ? 240f : 8f, 22f * k);
            var smoke = FxLibrary.Spawn(fx.smokeTrail, pos + Vector3.up * 3f, budget ? 270f : 10f, 7f * k);
            var fire2 = FxLibrary.Spawn(fx.fireLoop, pos + new Vector3(3.5f * k, 6f, -3f * k), budget ? 240f : 8f, 15f * k);
            // The class name is needed here because the local fx holds the FxLibrary instance.
            if (budget) { CityBuilding.fx.Add(fire); CityBuilding.fx.Add(fire2); CityBuilding.fx.Add(smoke); }
        }
    }
    /// <summary>
    /// Sets per-layer camera cull distances. Buildings cull nearer when the camera is low, while
    /// ground and barriers use fixed distances.
    /// </summary>
    public class CityCuller : MonoBehaviour
    {
        Camera last;
        float applied = -1f;
        void LateUpdate()
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            float h = cam.transform.position.y - 7f;
            // h is camera height above 7. At h of 30 or less, buildings cull at 450; at 180 or
            // more, at 1700; at 105, halfway, at 1075.
            float dist = Mathf.Lerp(CityBuilder.NearCullDistance, CityBuilder.CullDistance, Mathf.InverseLerp(30f, 180f, h));
            // Writes the array again only when the camera changes or the distance moves by 15 or
            // more, so small height changes do not rewrite it every frame.
            if (cam == last && Mathf.Abs(dist - applied) < 15f) return;
            float[] d = cam.layerCullDistances;
            d[CityBuilder.CityLayer] = dist;
            d[CityBuilder.CityGroundLayer] = CityBuilder.CullDistance;
            d[CityBuilder.BarrierLayer] = CityBuilder.BarrierCullDistance;
            cam.layerCullDistances = d;
            last = cam;
            applied = dist;
        }
    }
    public static class CityBuilder
    {
        public static GameObject Root { get; private set; }
        /// <summary>
        /// Total counts buildings made by Building and Destroyed counts OnKilled calls. Clear
        /// resets both.
        /// </summary>
        public static int Total, Destroyed;
        /// <summary>
        /// Layer indexes for city models, ground strips and alley barriers. CityCuller gives each
        /// of them its own cull distance.
        /// </summary>
        public const int CityLayer = 30;
        public const float CullDistance = 1700f;
        public const float NearCullDistance = 450f;
        public const int CityGroundLayer = 27;
        public const int BarrierLayer = 26;
        public const float BarrierCullDistance = 240f;
        public struct GunSite
        {
            public Vector3 pos;
            public float yaw;
        }
        public static readonly List<GunSite> GunSites = new List<GunSite>();
        /// <summary>
        /// Next CityBuilding.index to hand out. Build resets it to 0.
        /// </summary>
        static int index;
        static void ClearFires()
        {
            foreach (GameObject f in CityBuilding.fx)
                if (f != null) Object.Destroy(f);
            CityBuilding.fx.Clear();
            FxLibrary.ClearWrecks();
        }
        /// <summary>
        /// Destroys the whole city hierarchy and resets the counters, gun sites, grid and tracked
        /// fires. Build calls it first.
        /// </summary>
        public static void Clear()
        {
            if (Root != null) Object.Destroy(Root);
            Root = null;
            Total = 0;
            Destroyed = 0;
            GunSites.Clear();
            CityGrid.Reset();
            ClearFires();
        }
        /// <summary>
        /// Draws up to Length random entries and returns the first non-null one, so arrays with
        /// gaps usually still yield a prefab. Every draw consumes rng values, which makes the
        /// layout depend on the array contents as well as the seed.
        /// </summary>
        static T Pick<T>(System.Random rng, T[] a) where T : class
        {
            if (a == null || a.Length == 0) return null;
            for (int i = 0; i < a.Length; i++)
            {
                T x = a[rng.Next(a.Length)];
                if (x != null) return x;
            }
            return null;
        }
        static float Ground(float x, float z)
        {
            return BattleCatalog.TerrainHeight(x, z);
        }
        /// <summary>
        /// Wraps a prefab instance in a host at groundPos, turned by yaw. It strips the instance's
        /// colliders and rigidbodies, moves it to CityLayer with shadows off, then offsets it so
        /// its bounds are centred in x and z and its base sits sink below the host origin.
        /// </summary>
        public static GameObject PlaceModel(GameObject prefab, Vector3 groundPos, float yaw, Vector3 scale, Transform parent, string name = null, float sink = 0f)
        {
            var host = new GameObject(name ?? prefab.name);
            host.transform.SetParent(parent, false);
            host.transform.SetPositionAndRotation(groundPos, Quaternion.Euler(0f, yaw, 0f));
            var art = Object.Instantiate(prefab, host.transform);
            // Immediate removal means the prefab's colliders are gone before the bounds are
            // measured and before Building adds its own box.
            foreach (var c in art.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(c);
            foreach (var b in art.GetComponentsInChildren<Rigidbody>()) Object.DestroyImmediate(b);
            art.transform.localScale = scale;
            art.transform.localRotation = Quaternion.identity;
            art.transform.localPosition = Vector3.zero;
            host.layer = CityLayer;
            foreach (var x in art.GetComponentsInChildren<Transform>()) x.gameObject.layer = CityLayer;
            foreach (var r in art.GetComponentsInChildren<Renderer>()) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            Bounds b0 = UnitFactory.LocalBounds(art, host.transform);
            // Example: bounds centre (1, 2, -3) with min y of -0.5 gives offset (-1, 0.5, 3),
            // which puts the base on the ground point.
            art.transform.localPosition = new Vector3(-b0.center.x, -b0.min.y - sink, -b0.center.z);
            return host;
        }
        /// <summary>
        /// Finds a renderer whose name contains Door_Front and returns the yaw, in the host's local
        /// frame, from the model's overall centre toward that door. It returns 0 when there is no
        /// door or the door lies within 0.5 of the centre.
        /// </summary>
        static float FrontAngle(GameObject placed)
        {
            Renderer door = null;
            foreach (var r in placed.GetComponentsInChildren<Renderer>())
                if (r.name.IndexOf("Door_Front", System.StringComparison.OrdinalIgnoreCase) >= 0) { door = r; break; }
            if (door == null) return 0f;
            var rs = placed.GetComponentsInChildren<Renderer>();
            Bounds whole = rs[0].bounds;
            foreach (var r in rs) whole.Encapsulate(r.bounds);
            Vector3 d = placed.transform.InverseTransformDirection(door.bounds.center - whole.center);
            d.y = 0f;
            // Atan2(x, z) measures from local +z toward +x, so a door offset of (1, 0, 0) gives
            // 90.
            return d.sqrMagnitude < 0.25f ? 0f : Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        }
        static GameObject Building(GameObject prefab, Vector3 pos, float faceAngle, float scale, float hp,
            Transform parent, string label)
        {
            if (prefab == null) return null;
            GameObject host = PlaceModel(prefab, pos, 0f, Vector3.one * scale, parent, label, 0f);
            float door = FrontAngle(host);
            // Subtracting the door angle points the door toward faceAngle. A door at 90 with a
            // face angle of 180 gives yaw 90.
            host.transform.rotation = Quaternion.Euler(0f, faceAngle - door, 0f);
            // Child 0 is the art instance that PlaceModel created.
            var art = host.transform.GetChild(0).gameObject;
            Bounds b = UnitFactory.LocalBounds(art, host.transform);
            var box = host.AddComponent<BoxCollider>();
            box.center = b.center;
            // The box is 92% of the model in x and z, never narrower than 2, and the model's full
            // height.
            box.size = new Vector3(Mathf.Max(2f, b.size.x * 0.92f), b.size.y, Mathf.Max(2f, b.size.z * 0.92f));
            var d = host.AddComponent<Damageable>();
            d.team = Team.Central;
            d.kind = TargetKind.Structure;
            d.maxHealth = hp;
            d.scoreValue = 0;
            d.displayName = label;
            d.destroyDelay = 900f;
            var cb = host.AddComponent<CityBuilding>();
            cb.art = art;
            cb.box = box;
            cb.scale = scale;
            cb.yaw = host.transform.eulerAngles.y;
            cb.index = index++;
            d.Killed += (Damageable v, Owner a) => cb.OnKilled();
            Total++;
            return host;
        }
        static void Prop(GameObject prefab, Vector3 pos, float yaw, float scale, Transform parent)
        {
            if (prefab == null) return;
            PlaceModel(prefab, pos, yaw, Vector3.one * scale, parent);
        }
        /// <summary>
        /// The same seed gives the same layout as long as the catalog arrays stay the same, because
        /// rng draws follow a fixed loop order. Without an EscortCatalog it only logs a warning and
        /// leaves no city.
        /// </summary>
        public static void Build(int seed)
        {
            Clear();
            var cat = EscortCatalog.I;
            if (cat == null)
            {
                Debug.LogWarning("Escort: no EscortCatalog in the scene - run 'WW Flyers > Add Bomber Escort Assets To Scene'.");
                return;
            }
            var rng = new System.Random(seed);
            index = 0;
            GunSites.Clear();
            Root = new GameObject("City");
            if (!Application.isBatchMode) Root.AddComponent<CityCuller>();
            Transform ground = new GameObject("Ground").transform;
            ground.SetParent(Root.transform, false);
            Transform buildings = new GameObject("Buildings").transform;
            buildings.SetParent(Root.transform, false);
            Transform props = new GameObject("Props").transform;
            props.SetParent(Root.transform, false);
            // Road lines sit at x0 + 8 + n*112 and z0 + 8 + n*112, and block centres sit at +64 +
            // n*112. That gives 21 by 8 blocks around the centre z of 1065.
            float x0 = -1184f, z0 = 609f;
            // A single ground height, taken at the city centre and at least 7, is used for roads,
            // pads and lamp posts. Buildings and props sample Ground for each cell instead.
            float gy = Mathf.Max(7f, Ground(0f, 1065f));
            for (int ri = 0; ri <= 21; ri++)
            {
                float x = x0 + 8f + ri * 112f;
                // North-south strips, stretched along z by 182.4 to cover the city's depth.
                Flat(cat.road, new Vector3(x, gy + 0.18f, 1065f), 0f, 3.2f, 182.4f, ground);
            }
            for (int rj = 0; rj <= 8; rj++)
            {
                float zz = z0 + 8f + rj * 112f;
                Flat(cat.road, new Vector3(0f, gy + 0.2f, zz), 0f, 473.6f, 3.2f, ground);
            }
            for (int i = 0; i < 21; i++)
                for (int j = 0; j < 8; j++)
                {
                    float bxc = x0 + 64f + i * 112f;
                    float bzc = z0 + 64f + j * 112f;
                    Flat(cat.concrete, new Vector3(bxc, gy + 0.10f, bzc), 0f, 19.2f, 19.2f, ground);
                    for (int k = 0; k < 4; k++)
                    {
                        float yaw = (k < 2) ? 0f : 90f;
                        float sgn = (k % 2 == 0) ? -1f : 1f;
                        float off = 45.6f;
                        Vector3 pos = (k < 2) ? new Vector3(bxc, gy + 0.24f, bzc + sgn * off) :
                                                new Vector3(bxc + sgn * off, gy + 0.24f, bzc);
                        Flat(cat.footpath, pos, yaw, 19.2f, 1.5f, ground);
                    }
                    FillBlock(cat, rng, i, j, bxc, bzc, 28f, buildings, props);
                    // Lamp posts go only on checkerboard blocks, at four corners 49.5 out from the
                    // block centre.
                    if ((i + j) % 2 == 0)
                        foreach (float sx in new[] { -1f, 1f })
                            foreach (float sz in new[] { -1f, 1f })
                                Prop(cat.lightPost, new Vector3(bxc + sx * 49.5f, gy, bzc + sz * 49.5f), 0f, 1.4f, props);
                }
            Vector3 square = new Vector3(0f, gy, 1065f);
            Prop(cat.statue, square, 0f, 3.2f, props);
            for (int s = 0; s < 4; s++)
            {
                float a = s * 90f + 45f;
                Vector3 o = Quaternion.Euler(0f, a, 0f) * Vector3.forward * 9f;
                Prop(cat.flagPole, square + o, a, 3.4f, props);
            }
            // Places up to 70 vehicles on random road lines, each offset 3.5 to one side. It stops
            // early if no vehicle prefab can be picked.
            for (int i = 0; i < 70; i++)
            {
                bool northSouth = rng.Next(2) == 0;
                var v = Pick(rng, cat.vehicles);
                if (v == null) break;
                if (northSouth)
                {
                    float x = x0 + 8f + rng.Next(22) * 112f + (rng.Next(2) == 0 ? -3.5f : 3.5f);
                    float vz = z0 + 10f + (float)rng.NextDouble() * 892f;
                    Prop(v, new Vector3(x, gy + 0.25f, vz), x > 0f ? 0f : 180f, 2.2f, props);
                }
                else
                {
                    float z = z0 + 8f + rng.Next(9) * 112f + (rng.Next(2) == 0 ? -3.5f : 3.5f);
                    float vx = x0 + 10f + (float)rng.NextDouble() * 2348f;
                    Prop(v, new Vector3(vx, gy + 0.25f, z), z > 1065f ? 90f : -90f, 2.2f, props);
                }
            }
            // Two rows of gun sites south of the city, 95 and 190 before z0. The first row is
            // every 270 with up to 30 of jitter, the second every 540. Their y is left at 0.
            for (float x = x0 + 70f; x < x0 + 2368f - 40f; x += 270f)
                GunSites.Add(new GunSite { pos = new Vector3(x + (float)rng.NextDouble() * 30f, 0f, z0 - 95f), yaw = 0f });
            for (float x = x0 + 140f; x < x0 + 2368f - 40f; x += 540f)
                GunSites.Add(new GunSite { pos = new Vector3(x, 0f, z0 - 190f), yaw = 0f });
            // 22 emplacements spread evenly along the southern edge, flak for even k and
            // searchlights for odd k, each set on sampled ground.
            for (int k = 0; k < 22; k++)
            {
                float x = x0 + 20f + 2328f * k / 21f, z = z0 + 6f;
                Prop(k % 2 == 0 ? cat.flak : cat.searchlight, new Vector3(x, Ground(x, z), z), 0f,
                    k % 2 == 0 ? 2.4f : 2.8f, props);
            }
            Debug.Log("Escort: city of " + Total + " buildings built (seed " + seed + ").");
            string survey = CityGrid.Survey();
            if (Application.isBatchMode) Debug.Log(survey);
            // Chokes are read only after CityGrid.Survey has run on the placed city.
            for (int g = 0; g < CityGrid.Chokes.Count; g++) Barricade(cat, CityGrid.Chokes[g], props, g);
        }
        /// <summary>
        /// Returns the first clutter prefab whose name contains part. Otherwise it returns the
        /// first non-null entry found from idx onward, wrapping around.
        /// </summary>
        static GameObject Clutter(EscortCatalog cat, string part, int idx)
        {
            if (cat.clutter == null || cat.clutter.Length == 0) return null;
            foreach (var c in cat.clutter) if (c != null && c.name.IndexOf(part, System.StringComparison.OrdinalIgnoreCase) >= 0) return c;
            for (int k = 0; k < cat.clutter.Length; k++) { var c = cat.clutter[(idx + k) % cat.clutter.Length]; if (c != null) return c; }
            return null;
        }
        static void Barricade(EscortCatalog cat, CityGrid.Choke at, Transform parent, int n)
        {
            // Two of every three barricades are crates: n of 0 and 1 give crates, n of 2 gives
            // barrels.
            bool crates = (n % 3) != 2;
            GameObject pile = crates ? Clutter(cat, "Crate_Pile_01", n) : Clutter(cat, "Barrel_Pile_01", n);
            if (pile == null) return;
            // The jitter (n*37 mod 21) - 10 lies between -10 and 10. For n of 1, 37 mod 21 is 16,
            // which gives 6 degrees.
            float yaw = (at.alongZ ? 0f : 90f) + ((n * 37) % 21 - 10);
            GameObject go = PlaceModel(pile, at.pos, yaw, Vector3.one * (crates ? 2.2f : 2.0f), parent, "Alley barrier", 0f);
            // The pile moves to BarrierLayer for its own cull distance. The collider child added
            // next stays on CityLayer.
            foreach (var t in go.GetComponentsInChildren<Transform>()) t.gameObject.layer = BarrierLayer;
            var host = new GameObject("Block") { layer = CityLayer };
            host.transform.SetParent(go.transform, false);
            // The collider is turned in world space to the choke axis without the jitter, so its
            // 6.5-wide box spans the alley squarely.
            host.transform.rotation = Quaternion.Euler(0f, at.alongZ ? 0f : 90f, 0f);
            var bx = host.AddComponent<BoxCollider>();
            bx.center = new Vector3(0f, 2.75f, 0f);
            bx.size = new Vector3(6.5f, 5.5f, 2.2f);
        }
        static void Flat(GameObject prefab, Vector3 pos, float yaw, float sx, float sz, Transform parent)
        {
            if (prefab == null) return;
            GameObject go = PlaceModel(prefab, pos, yaw, new Vector3(sx, 1f, sz), parent);
            go.transform.position = pos;
            // Ground pieces use CityGroundLayer, which CityCuller keeps at the full cull distance.
            foreach (var t in go.GetComponentsInChildren<Transform>()) t.gameObject.layer = CityGroundLayer;
        }
        /// <summary>
        /// Fills a block's 3 by 3 cells around (bx, bz). Block indices decide the block type, then
        /// per-cell rng draws choose props or a building.
        /// </summary>
        static void FillBlock(EscortCatalog cat, System.Random rng, int bi, int bj, float bx, float bz, float cell, Transform buildings, Transform props)
        {
            // u and w map block indices to about -1..1 from the centre, and d is the larger of the
            // two. Example: bi 10, bj 4 gives u 0, w 0.125 and d 0.125, so the block is core. Edge
            // blocks have d above 0.8.
            float u = (bi - 10f) / 10.5f;
            float w = (bj - 3.5f) / 4f;
            float d = Mathf.Max(Mathf.Abs(u), Mathf.Abs(w));
            // A park when (7*bi + 3*bj) mod 12 is 0, for example blocks (0,0) and (3,1).
            bool park = (bi * 7 + bj * 3) % 12 == 0;
            bool core = (d < 0.38f);
            bool industry = (bj == 0 && bi % 4 == 3);
            bool flakBlk = (bj == 0 && bi % 4 == 0);
            bool state = (bi == 9 || bi == 10) && bj == 4;
            bool grove = (bj == 7 && bi % 5 == 2);
            for (int i = 0; i < 3; i++)
                for (int k = 0; k < 3; k++)
                {
                    float x = bx + (i - 1) * cell, z = bz + (k - 1) * cell;
                    float gy = Ground(x, z);
                    Vector3 p = new Vector3(x, gy, z);
                    bool centre = (i == 1 && k == 1);
                    float yaw;
                    // Edge cells face outward to their street, and corner cells pick randomly
                    // between the two streets they touch.
                    if (centre) yaw = rng.Next(4) * 90f;
                    else if (k == 0 && i != 1) yaw = rng.Next(2) == 0 ? 180f : (i == 0 ? -90f : 90f);
                    else if (k == 2 && i != 1) yaw = rng.Next(2) == 0 ? 0f : (i == 0 ? -90f : 90f);
                    else if (k == 0) yaw = 180f;
                    else if (k == 2) yaw = 0f;
                    else yaw = i == 0 ? -90f : 90f;
                    // r is drawn for every cell, including cells that ignore it, so the sequence
                    // of later draws does not depend on block type.
                    double r = rng.NextDouble();
                    // Block types are checked in this order: park, grove, flak, state, industry. A
                    // block that matches several takes the first.
                    if (park && centre)
                    {
                        GunSites.Add(new GunSite { pos = p, yaw = rng.Next(4) * 90f });
                        for (int s = 0; s < 4; s++)
                            Prop(Pick(rng, cat.clutter), p + Quaternion.Euler(0f, s * 90f + 45f, 0f) * Vector3.forward * 11f,
                                rng.Next(360), 2.2f, props);
                        continue;
                    }
                    if (grove)
                    {
                        if (centre || r < 0.5)
                            Prop(Pick(rng, cat.trees), p + new Vector3((float)rng.NextDouble() * 6f - 3f, 0f, (float)rng.NextDouble() * 6f - 3f),
                                rng.Next(360), 1.5f + (float)rng.NextDouble() * 0.7f, props);
                        continue;
                    }
                    if (flakBlk && centre)
                    {
                        for (int s = 0; s < 3; s++)
                            Prop(cat.flak, p + new Vector3((s - 1) * 9f, 0f, 0f), 0f, 2.6f, props);
                        continue;
                    }
                    if (state && centre)
                    {
                        Building(cat.stateBuilding, p, 180f, 2.3f, 280f, buildings, "State Building");
                        continue;
                    }
                    if (industry)
                    {
                        if (centre) Prop(Pick(rng, cat.clutter), p, rng.Next(360), 2.6f, props);
                        else Building(Pick(rng, cat.industrial), p, yaw, 1.7f, 150f, buildings, "Factory");
                        continue;
                    }
                    if (centre && r < 0.55)
                    {
                        Prop(r < 0.25 ? Pick(rng, cat.trees) : Pick(rng, cat.clutter), p, rng.Next(360),
                            r < 0.25 ? 1.7f : 2.4f, props);
                        continue;
                    }
                    // About 6% of non-centre cells are left empty.
                    if (r > 0.94 && !centre) continue;
                    // Core blocks get offices with r below 0.55, edge blocks get cottages with r
                    // below 0.30, and the remaining cells get houses.
                    if (core && r < 0.55)
                        Building(Pick(rng, cat.towers), p, yaw, 2.5f, 200f, buildings, "Office");
                    else if (d > 0.8 && r < 0.30)
                        Building(Pick(rng, cat.farmHouses), p, yaw, 2.5f, 80f, buildings, "Cottage");
                    else
                        Building(Pick(rng, cat.townHouses), p, yaw, 1.85f + (float)rng.NextDouble() * 0.15f, 115f, buildings, "House");
                }
        }
    }
}
