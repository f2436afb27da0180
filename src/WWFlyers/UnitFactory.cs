/*
 * Builds in-game objects from catalog art, and wrecks from destroyed ones. UnitFactory.Make puts
 * an art instance under a fresh root, strips its physics, optionally tints it, grounds it on the
 * pivot and sizes a root box collider from LocalBounds. Objects made wreckable carry a
 * WreckSource, which sits in a static live list while enabled and leaves a short-lived ghost entry
 * when destroyed. FindNear uses these to match a wreck to a nearby or just-destroyed unit of the
 * same kind, and Fallback gives a catalog-based alternative. Wreck.Make reuses UnitFactory.Make,
 * then blackens, tilts and breaks the result, while AmbientFix sets a fixed trilight ambient after
 * every scene load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WWFlyers;

namespace WWFlyers
{
    /// <summary>
    /// Spawns battlefield meshes from catalog prefabs: tinted per team, scaled, with a
    /// gameplay box collider wrapped around the existing prefab hierarchy.
    /// </summary>
    public static class UnitFactory
    {
        /// <summary>Material names by the slot they dress.</summary>
        private static readonly string[] MainMats = new[]
        {
            "British Soldier Outfit 1", "German Soldier Outfit 1",
            "British Tank 1", "German Tank 1", "Artillery 2",
        };
        /// <summary>
        /// Second-tone materials, which take the darker trim shade; "Artillery 1" is also tested by
        /// the wheel check in TintForTeam, which is tried first and wins.
        /// </summary>
        private static readonly string[] DarkMats = new[]
        {
            "British Soldier Outfit 2", "German Soldier Outfit 2",
            "British Tank 2", "German Tank 2", "Artillery 1",
        };
        /// <summary>
        /// Helmet materials, tinted with the lighter hat shade.
        /// </summary>
        private static readonly string[] HelmetMats = new[] { "British Helmet 1", "German Helmet 2" };

        /// <summary>
        /// Wraps an instance of the prefab in a new root, strips its colliders and rigidbodies,
        /// tints it for the team and fits a box collider around it.
        /// </summary>
        public static GameObject Make(GameObject prefab, string name, float scale, float yawOffset, Vector3 pos, Quaternion rot, Team team = Team.None, bool wreckable = false)
        {
            // The root is what callers move and hit; the prefab art becomes its child so it can be
            // offset and rotated locally without touching the root's pose.
            GameObject go = new GameObject(name);
            if (wreckable)
            {
                // Only wreckable objects record their source art, so only they can later be
                // matched by WreckSource.FindNear.
                WreckSource src = go.AddComponent<WreckSource>();
                src.prefab = prefab;
                src.scale = scale;
                src.yawOffset = yawOffset;
            }
            go.transform.SetPositionAndRotation(pos, rot);
            // The root is posed first and the art is instantiated as its child; the art's local
            // scale, rotation and position are all overwritten below.
            GameObject art = UnityEngine.Object.Instantiate(prefab, go.transform);
            // Source colliders sit on the parts, not the root, so the art is inert and the root box drives hits.
            foreach (Collider c in art.GetComponentsInChildren<Collider>())
            {
                // DestroyImmediate rather than Destroy, so the parts' colliders are gone before
                // the root box is added and before any caller searches this hierarchy for
                // colliders in the same frame.
                UnityEngine.Object.DestroyImmediate(c);
            }
            foreach (Rigidbody rb in art.GetComponentsInChildren<Rigidbody>())
            {
                // Rigidbodies go too, so no part is simulated on its own under the root.
                UnityEngine.Object.DestroyImmediate(rb);
            }
            if (team != Team.None)
            {
                // Team.None keeps the prefab's own materials; Wreck.Make passes no team and
                // replaces them later.
                TintForTeam(art, team);
            }

            // Scale and yaw are applied before measuring, so the hitbox matches what is drawn.
            art.transform.localScale = Vector3.one * scale;
            art.transform.localRotation = Quaternion.Euler(0f, yawOffset, 0f);

            // Base on the ground, centered on the pivot, before measuring the hitbox.
            art.transform.localPosition = Vector3.zero;
            // First measurement, with the art at the pivot, in the root's local space.
            Bounds b = LocalBounds(art, go.transform);
            // Shifts the mesh so it is centred on x and z and its lowest point sits at local y 0.
            // Example: bounds centre (0.5, 1, -0.2) with min y -0.3 gives local position (-0.5,
            // 0.3, 0.2).
            art.transform.localPosition = new Vector3(-b.center.x, -b.min.y, -b.center.z);
            // Measured again after the shift; the box below uses these bounds, whose base is now
            // at about y 0.
            b = LocalBounds(art, go.transform);

            // Hits are forgiving: a little narrower than the mesh.
            BoxCollider box = go.AddComponent<BoxCollider>();
            // Width and depth are 85% of the mesh with a floor of 0.8, and height stays full.
            // Example: 4 wide gives 3.4; 0.6 wide gives 0.51, raised to 0.8.
            box.size = new Vector3(Mathf.Max(0.8f, b.size.x * 0.85f), b.size.y, Mathf.Max(0.8f, b.size.z * 0.85f));
            box.center = b.center;

            // The root carries the box collider; callers that want no hits remove it themselves,
            // as the transport and wreck code do.
            return go;
        }

        /// <summary>Recolours materials by their slot, read from the material name, and makes them matte.</summary>
        public static void TintForTeam(GameObject art, Team team)
        {
            // Allies olive, Central grey.
            Color main = team == Team.Allies ? new Color(0.3f, 0.4f, 0.18f) : new Color(0.42f, 0.43f, 0.45f);
            // Dark and hat shades scale each channel of the team colour. Example: Allies olive
            // (0.3, 0.4, 0.18) gives dark (0.204, 0.272, 0.122) and hat (0.24, 0.32, 0.144); any
            // team other than Allies gets the grey.
            Color dark = new Color(main.r * 0.68f, main.g * 0.68f, main.b * 0.68f);   // trim / second shirt
            Color hat = new Color(main.r * 0.8f, main.g * 0.8f, main.b * 0.8f);   // helmet: never near-black
            // Wood ignores the team, so gun wheels look the same on both sides.
            Color wood = new Color(0.30f, 0.20f, 0.10f);

            foreach (Renderer r in art.GetComponentsInChildren<Renderer>())
            {
                // Reading Renderer.materials yields per-renderer instances, so the tint does not
                // reach the shared prefab materials; the array must be written back at the end.
                Material[] mats = r.materials;
                // Wheel renderers are picked by name, and names that contain Angle or Reload are
                // excluded even if they also contain Wheel.
                bool wheel = r.name.Contains("Wheel") && !r.name.Contains("Angle") && !r.name.Contains("Reload");
                foreach (Material m in mats)
                {
                    // Instanced materials carry a " (Instance)" suffix; removing it lets the names
                    // match the slot lists.
                    string n = m.name.Replace(" (Instance)", "");
                    // Materials without a _Color property keep their colour but can still be made
                    // matte below.
                    if (m.HasProperty("_Color"))
                    {
                        // Checked first: on wheel renderers the dark-list material "Artillery 1"
                        // becomes wood instead of the team trim.
                        if (wheel && n == "Artillery 1")
                        {   // gun wheels: dark wood
                            m.SetColor("_Color", wood);
                        }
                        else if (Array.IndexOf(MainMats, n) >= 0)
                        {
                            m.SetColor("_Color", main);
                        }
                        else if (Array.IndexOf(DarkMats, n) >= 0)
                        {
                            m.SetColor("_Color", dark);
                        }
                        else if (Array.IndexOf(HelmetMats, n) >= 0)
                        {
                            m.SetColor("_Color", hat);
                        }
                    }
                    // Every material with _Glossiness is made near-matte, including those whose
                    // colour was left alone.
                    if (m.HasProperty("_Glossiness"))
                    {
                        m.SetFloat("_Glossiness", 0.08f);
                    }
                }
                // Writing the edited array back assigns the tinted instances to the renderer.
                r.materials = mats;
            }
        }

        /// <summary>Bounds of the renderers only, converted into the root's own local space.</summary>
        public static Bounds LocalBounds(GameObject art, Transform root)
        {
            // With no renderers, the zero-sized bounds at the root origin are returned.
            Bounds total = new Bounds(Vector3.zero, Vector3.zero);
            // The first corner seeds the bounds; encapsulating into the zero-sized default would
            // wrongly pull the origin in.
            bool first = true;
            foreach (Renderer r in art.GetComponentsInChildren<Renderer>())
            {
                // Renderer.bounds is a world-space axis-aligned box, so its corners are
                // transformed one by one.
                Bounds wb = r.bounds;
                for (int i = 0; i < 8; i++)
                {
                    // Bits 0, 1 and 2 of i choose the sign on x, y and z, covering all 8 corners;
                    // i = 5 (binary 101) is (+x, -y, +z).
                    Vector3 corner = wb.center + Vector3.Scale(wb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    // Into the root's space, so its position and rotation drop out; a rotated part
                    // can still enlarge the result, because it encloses a world-aligned box.
                    Vector3 p = root.InverseTransformPoint(corner);
                    if (first)
                    {
                        total = new Bounds(p, Vector3.zero);
                        first = false;
                    }
                    else
                    {
                        total.Encapsulate(p);
                    }
                }
            }
            return total;
        }
    }

    // -------------------------------------------------------------- wrecks ------

    /// <summary>
    /// Remembers what a ground unit was made of, so a wreck can be built from the same art.
    /// </summary>
    public class WreckSource : MonoBehaviour
    {
        /// <summary>The source art prefab.</summary>
        public GameObject prefab;
        /// <summary>
        /// Scale and yaw offset that were given to UnitFactory.Make, replayed when a wreck is built
        /// from this source.
        /// </summary>
        public float scale;
        public float yawOffset;

        /// <summary>
        /// Enabled sources, kept by OnEnable and OnDisable and scanned by FindNear.
        /// </summary>
        public static readonly List<WreckSource> Live = new List<WreckSource>();
        /// <summary>
        /// Recently destroyed sources; FindNear drops entries once they are older than 4 seconds.
        /// </summary>
        private static readonly List<Ghost> ghosts = new List<Ghost>();

        /// <summary>
        /// Snapshot of a destroyed source: art settings, time of death, last pose and target kind.
        /// </summary>
        private struct Ghost
        {
            public GameObject prefab;
            public float scale;
            public float yaw;
            public float at;
            public Vector3 pos;
            public Quaternion rot;
            public TargetKind kind;
        }

        /// <summary>
        /// Result of FindNear or Fallback: the art to rebuild and the rotation to use.
        /// </summary>
        public struct Info
        {
            public GameObject prefab;
            public float scale;
            public float yaw;
            public Quaternion rot;
        }

        private void OnEnable()
        {
            Live.Add(this);
        }

        private void OnDisable()
        {
            // Unity calls OnDisable before OnDestroy, so a destroyed unit has already left Live
            // when its ghost is recorded.
            Live.Remove(this);
        }

        private void OnDestroy()
        {
            if (prefab == null || !gameObject.scene.isLoaded)
            {
                return;   // whole-scene teardown, nothing left to wreck
            }
            // A source with no Damageable is recorded as a Soldier.
            Damageable d = GetComponent<Damageable>();
            // The ghost keeps the last pose, so a wreck spawned shortly afterwards can still copy
            // this unit's art.
            ghosts.Add(new Ghost
            {
                prefab = prefab,
                scale = scale,
                yaw = yawOffset,
                at = Time.time,
                pos = transform.position,
                rot = transform.rotation,
                kind = d != null ? d.kind : TargetKind.Soldier,
            });
        }

        /// <summary>Generic kind hulk when nothing like the target is still standing nearby.</summary>
        public static bool Fallback(TargetKind kind, out Info info)
        {
            // info stays default, with a null prefab, on every path that returns false.
            info = default;
            BattleCatalog b = BattleCatalog.I;
            if (b == null)
            {
                return false;
            }
            // Random yaw, since no standing unit supplies a heading.
            Quaternion rot = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            if (kind == TargetKind.Tank)
            {
                // Tanks pick either side's tank at even odds.
                info = new Info
                {
                    prefab = UnityEngine.Random.value < 0.5f ? b.alliesTank : b.centralTank,
                    scale = b.tankHullScale,
                    yaw = b.tankYaw,
                    rot = rot,
                };
            }
            else if (kind == TargetKind.Gun)
            {
                info = new Info { prefab = b.artillery, scale = b.artilleryScale, yaw = b.artilleryYaw, rot = rot };
            }
            // Kinds other than Tank and Gun leave the prefab null and return false, as does a
            // catalog entry that is null.
            return info.prefab != null;
        }

        /// <summary>
        /// Finds the nearest live source, then the nearest unexpired ghost, of the given kind
        /// within maxDist, keeping whichever is strictly nearer.
        /// </summary>
        public static bool FindNear(Vector3 pos, TargetKind kind, out Info info, float maxDist = 8f)
        {
            info = default;
            // Squared distances are compared; the default of 8 gives a limit of 64, so a match
            // must be under 8 units away.
            float best = maxDist * maxDist;
            foreach (WreckSource w in Live)
            {
                // Destroyed objects compare equal to null while still listed, so they are skipped.
                if (w == null || w.prefab == null)
                {
                    continue;
                }
                Damageable d = w.GetComponent<Damageable>();
                if (d == null || d.kind != kind)
                {
                    continue;
                }
                float sq = (w.transform.position - pos).sqrMagnitude;
                // Strict less-than: on a tie the earlier candidate is kept, and live sources are
                // checked before ghosts.
                if (sq < best)
                {
                    best = sq;
                    info = new Info { prefab = w.prefab, scale = w.scale, yaw = w.yawOffset, rot = w.transform.rotation };
                }
            }
            // Runs backwards so RemoveAt does not skip the next entry.
            for (int i = ghosts.Count - 1; i >= 0; i--)
            {
                Ghost g = ghosts[i];
                // Ghosts live 4 seconds and are pruned only here, so the list shrinks only when
                // FindNear runs.
                if (Time.time - g.at > 4f)
                {
                    ghosts.RemoveAt(i);   // aged out
                    continue;
                }
                if (g.kind != kind)
                {
                    continue;
                }
                float sq = (g.pos - pos).sqrMagnitude;
                if (sq < best)
                {
                    best = sq;
                    info = new Info { prefab = g.prefab, scale = g.scale, yaw = g.yaw, rot = g.rot };
                }
            }
            // False means nothing matched in range; Fallback can then supply a generic hulk.
            return info.prefab != null;
        }
    }

    public static class Wreck
    {
        /// <summary>
        /// Lowercase name fragments that mark a tank child as turret gear.
        /// </summary>
        private static readonly string[] TurretParts = new[] { "turret", "tower", "gun", "barrel", "mortar", "cannon", "cover" };

        /// <summary>
        /// Builds a burnt, tilted, collider-free copy of the art described by info at pos.
        /// </summary>
        public static GameObject Make(WreckSource.Info info, Vector3 pos, TargetKind kind)
        {
            // No team, so the art keeps its prefab colours until they are replaced below.
            GameObject go = UnitFactory.Make(info.prefab, "Wreck", info.scale, info.yaw, pos, info.rot);
            foreach (Collider c in go.GetComponentsInChildren<Collider>())
            {
                // Destroy is deferred to the end of the frame; this also removes the root box
                // collider, so the wreck ends up with no collider.
                UnityEngine.Object.Destroy(c);
            }
            // Blocker radius 8 for tank wrecks and 3.5 for others.
            GroundUnit.AddBlocker(go.transform, kind == TargetKind.Tank ? 8f : 3.5f, null);

            // Blacken: every material becomes a burnt copy of the wreck material, keeping its texture.
            Burnt burnt = go.AddComponent<Burnt>();
            // A loaded resource is shared and is not added to the burnt list; only the fallback
            // material created here is freed with the wreck.
            Material wreckMat = Resources.Load<Material>("FxWreck");
            if (wreckMat == null)
            {
                burnt.mats.Add(wreckMat = new Material(Shader.Find("Legacy Shaders/Diffuse")));
            }
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
            {
                // sharedMaterials is read so no throwaway instances are made before each slot is
                // replaced; empty slots stay empty.
                Material[] mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    Material m = mats[i];
                    if (m == null)
                    {
                        continue;
                    }
                    // A fresh copy per slot keeps that slot's texture but takes the wreck
                    // material's shader, and each copy is tracked so Burnt frees it.
                    Material w = new Material(wreckMat);
                    w.mainTexture = m.mainTexture;
                    w.color = new Color(0.36f, 0.32f, 0.29f);
                    mats[i] = w; burnt.mats.Add(w);
                }
                r.materials = mats;
            }

            // Tipped onto one side and sunk a little, so they read as debris rather than an abandoned unit.
            Transform art = go.transform.GetChild(0);
            // One side is drawn once and shared by the roll and the turret offset, so both lean
            // the same way.
            float side = UnityEngine.Random.value < 0.5f ? -1f : 1f;
            // Pitch within ±4 degrees and roll of 4 to 9 degrees, applied after the art's existing
            // yaw offset.
            art.localRotation = art.localRotation * Quaternion.Euler(UnityEngine.Random.Range(-4f, 4f), 0f, side * UnityEngine.Random.Range(4f, 9f));
            // The sink scales with the unit: a scale of 2.4 sinks 0.36 units.
            art.position += Vector3.down * (0.15f * info.scale);

            // A tank wreck has its turret parts knocked askew; other wrecks get their barrel tilted.
            if (kind == TargetKind.Tank)
            {
                // Only direct children of the art are examined; deeper turret parts move with
                // their parent.
                foreach (Transform child in art)
                {
                    string n = child.name.ToLowerInvariant();
                    bool turret = false;
                    foreach (string part in TurretParts)
                    {
                        if (n.Contains(part))
                        {
                            turret = true;
                            break;
                        }
                    }
                    if (!turret)
                    {
                        continue;
                    }
                    // Moved 0.55 toward the roll side, lifted 0.28 and jittered up to 0.2 along z,
                    // then rolled 24 degrees about the parent's z axis, because the extra rotation
                    // is applied on the left.
                    child.localPosition += new Vector3(side * 0.55f, 0.28f, UnityEngine.Random.Range(-0.2f, 0.2f));
                    child.localRotation = Quaternion.Euler(0f, 0f, side * 24f) * child.localRotation;
                }
            }
            else
            {
                // Non-tank wrecks get a BarrelTilt with pitch -4.
                go.AddComponent<BarrelTilt>().pitch = -4f;
            }
            // A wreck does not itself leave a wreck.
            WreckSource live = go.GetComponent<WreckSource>();
            if (live != null)
            {
                UnityEngine.Object.Destroy(live);
            }
            return go;
        }

        /// <summary>Frees the wreck's burnt materials with it.</summary>
        private class Burnt : MonoBehaviour
        {
            public readonly List<Material> mats = new List<Material>();
            /// <summary>
            /// Runs when the wreck is destroyed and frees every material created for it.
            /// </summary>
            private void OnDestroy() { foreach (Material m in mats) Destroy(m); }
        }
    }

    /// <summary>
    /// Replaces the scene ambient with a fixed trilight sky / equator / ground setting.
    /// </summary>
    public static class AmbientFix
    {
        /// <summary>
        /// Runs once, after the first scene has loaded.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Init()
        {
            if (Application.isBatchMode)
            {
                return;   // no graphics in batch mode
            }
            Apply();
            // The handler applies the settings again on each later scene load, because every scene
            // brings its own ambient settings.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (s, m) => Apply();
        }

        private static void Apply()
        {
            RenderSettings.ambientSkyColor = new Color(0.50f, 0.56f, 0.65f);
            RenderSettings.ambientEquatorColor = new Color(0.42f, 0.44f, 0.45f);
            RenderSettings.ambientGroundColor = new Color(0.30f, 0.26f, 0.20f);
            // Trilight mode makes the three colours above the ambient source.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        }
    }
}
