/*
 * Renders one preview subject (an aircraft, a field gun or a soldier) into a render texture, far
 * above the battlefield, with its own camera and two directional lights. Awake builds the camera
 * and lights, which see only layer 31. Each Show method replaces the current model and puts every
 * part of it on that layer. It then fits the camera to the combined renderer bounds and records
 * what is shown, so a repeat call for the same subject returns early. Update then turns whichever
 * model is present.
 */
using UnityEngine;

namespace WWFlyers
{
    /// <summary>Renders one aircraft alone, slowly turning, into a texture for a garage cube.</summary>
    public class PlanePreview : MonoBehaviour
    {
        /// <summary>
        /// The camera and both lights cull to this layer alone, so they draw and light only objects
        /// moved onto it.
        /// </summary>
        public const int Layer = 31;
        public RenderTexture Texture { get; private set; }
        private Camera cam;
        private GameObject model;
        private Light lamp;
        private PlaneDef shown;

        void Awake()
        {
            // 900 by 375 with a 24-bit depth buffer and 4x MSAA; the preview camera renders here
            // instead of to the screen.
            Texture = new RenderTexture(900, 375, 24, RenderTextureFormat.ARGB32) { antiAliasing = 4 };
            var cg = new GameObject("PreviewCam"); cg.transform.SetParent(transform, false);
            cam = cg.AddComponent<Camera>();
            cam.targetTexture = Texture;
            cam.clearFlags = CameraClearFlags.SolidColor;
            // A clear colour of zero alpha leaves every pixel the model doesn't cover transparent
            // in the texture.
            cam.backgroundColor = new Color(0, 0, 0, 0);
            cam.cullingMask = 1 << Layer;
            // A narrow view; the distance multipliers in the Show methods frame the model at this
            // field of view.
            cam.fieldOfView = 26;
            cam.nearClipPlane = 0.5f; cam.farClipPlane = 200;

            var lg = new GameObject("PreviewLamp"); lg.transform.SetParent(transform, false);
            lamp = lg.AddComponent<Light>();
            lamp.type = LightType.Directional;
            lamp.intensity = 1.7f;
            lamp.color = new Color(1f, 0.97f, 0.9f);
            lamp.cullingMask = 1 << Layer;
            lamp.transform.rotation = Quaternion.Euler(38, 150, 0);
            // A weaker, warmer second light from another angle, so the sides the key lamp misses
            // aren't black.
            var f = new GameObject("PreviewFill"); f.transform.SetParent(transform, false);
            var fill = f.AddComponent<Light>();
            fill.type = LightType.Directional;
            fill.intensity = 0.7f;
            fill.color = new Color(1f, 0.93f, 0.8f);
            fill.cullingMask = 1 << Layer;
            fill.transform.rotation = Quaternion.Euler(-20, -30, 0);
        }

        /// <summary>
        /// Release frees the texture's GPU memory before the texture object itself is destroyed.
        /// </summary>
        void OnDestroy() { if (model != null) Destroy(model); if (Texture != null) { Texture.Release(); Destroy(Texture); } }

        public void ShowCannon(Team team)
        {
            // The cannon's key is just the team number, so a repeat call for the same team with a
            // live model does nothing.
            if (shownKey == (int)team && model != null) return;
            shownKey = (int)team;
            // Clearing the plane and skin makes a later Show of the previously shown plane rebuild
            // instead of returning early.
            shown = null;
            shownSkin = -1;
            if (model != null) Destroy(model);
            var cat = BattleCatalog.I;
            if (cat == null || cat.artillery == null) return;
            model = UnitFactory.Make(cat.artillery, "PreviewCannon",
                                     cat.artilleryScale, cat.artilleryYaw, Origin,
                                     Quaternion.identity, team, false);
            // Colliders are stripped because the preview only needs to be drawn.
            foreach (var c in model.GetComponentsInChildren<Collider>()) Destroy(c);
            model.transform.rotation = Quaternion.Euler(10, yaw, 0);
            foreach (Transform t in model.GetComponentsInChildren<Transform>()) t.gameObject.layer = Layer;
            // Bounds start from the first renderer, not from a zero box at Origin, so Origin isn't
            // forced into them; with no renderers the box stays zero-sized at Origin.
            var b = new Bounds(Origin, Vector3.zero);
            bool first = true;
            foreach (var r in model.GetComponentsInChildren<Renderer>())
            { if (first) { b = r.bounds; first = false; } else b.Encapsulate(r.bounds); }
            // Twice the half-diagonal: extents of (1, 1, 2) give a magnitude of about 2.45, so the
            // camera sits about 4.9 units back.
            float dist = b.extents.magnitude * 2f;
            cam.transform.position = Origin + new Vector3(0, 1.2f, -dist);
            cam.transform.LookAt(b.center);
        }

        // A lone soldier for the garage cube — full scale, not the crowd size.
        public void ShowSoldier(Team team, SoldierClass cls = SoldierClass.Support)
        {
            // For example, team 1, class 2 and era 1 give 10 + 3 + 2 + 100 = 115. Soldier keys
            // start at 10, which Update reads to keep a soldier upright.
            int key = 10 + (int)team * 3 + (int)cls + (int)MatchRules.CurrentEra * 100;
            if (shownKey == key && model != null) return;
            shownKey = key;
            shown = null;
            shownSkin = -1;
            if (model != null) Destroy(model);
            var cat = BattleCatalog.I;
            // A FootGear body for the current era, team and class takes priority; without one, the
            // catalog's soldier for the team is used.
            var modern = FootGear.I != null ? FootGear.I.BodyFor(MatchRules.CurrentEra, team, cls) : null;  // Modern era
            var art = cat == null ? null
                : modern != null ? modern
                : (team == Team.Central ? cat.centralSoldier : cat.alliesSoldier);
            // A missing catalog also ends here, because art is null then, so cat is known to be
            // set below.
            if (art == null) return;
            model = UnitFactory.Make(art, "PreviewSoldier", cat.unitScale,
                                     cat.soldierYaw, Origin, Quaternion.identity,
                                     team, false);
            // The catalog body is tinted per class, while a FootGear body gets its held item
            // swapped instead; both act on the first child.
            if (modern == null && model.transform.childCount > 0)
                SoldierClasses.TintWW1(model.transform.GetChild(0).gameObject, team, cls);
            if (modern != null && model.transform.childCount > 0)
                SoldierClasses.SwapHeld(model.transform.GetChild(0).gameObject, team, cls);
            foreach (var c in model.GetComponentsInChildren<Collider>()) Destroy(c);
            // Pose it like the men on the ground: rifle up, upright.
            var anim = model.GetComponentInChildren<Animator>();
            var animCtl = Resources.Load<RuntimeAnimatorController>("SoldierAnimator");
            if (anim != null && animCtl != null)
            {
                anim.runtimeAnimatorController = animCtl;
                // Root motion off keeps the animation from carrying the model away from Origin;
                // AlwaysAnimate keeps the pose updating whatever the visibility.
                anim.applyRootMotion = false;
                anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                anim.SetBool("Aim", true);
            }
            model.transform.rotation = Quaternion.Euler(0, yaw, 0);
            foreach (Transform t in model.GetComponentsInChildren<Transform>()) t.gameObject.layer = Layer;
            SoldierClasses.Mark(model, team, (int)cls);
            if (cat.rifle != null)   // the rifle, raised, like in the field
            {
                var soldierAnim = model.AddComponent<SoldierAnim>();
                soldierAnim.rifle = cat.rifle;
                soldierAnim.SetEngaged(true);
            }
            var b = new Bounds(Origin, Vector3.zero);
            bool first = true;
            foreach (var r in model.GetComponentsInChildren<Renderer>())
            { if (first) { b = r.bounds; first = false; } else b.Encapsulate(r.bounds); }
            // A wider 2.6 multiplier than the cannon's, with the camera raised by half the bounds
            // height rather than a fixed 1.2.
            float dist = b.extents.magnitude * 2.6f;
            cam.transform.position = Origin + new Vector3(0, b.extents.y, -dist);
            cam.transform.LookAt(b.center);
        }

        public void Show(PlaneDef def, int skin)
        {
            // Planes are cached by definition and skin; a key of -1 lies below the soldier range,
            // so Update keeps the plane tilted.
            if (def == shown && skin == shownSkin && model != null) return;
            shown = def; shownSkin = skin; shownKey = -1;
            if (model != null) Destroy(model);
            model = PlaneFactory.BuildArt(def, skin);
            model.name = "PreviewPlane";
            model.transform.position = Origin;
            model.transform.rotation = Quaternion.Euler(10, yaw, 0);
            foreach (Transform t in model.GetComponentsInChildren<Transform>()) t.gameObject.layer = Layer;
            var b = new Bounds(Origin, Vector3.zero);
            bool first = true;
            foreach (var r in model.GetComponentsInChildren<Renderer>())
            { if (first) { b = r.bounds; first = false; } else b.Encapsulate(r.bounds); }
            // The camera aims at Origin, not the bounds centre, so the plane turns about the
            // middle of the frame.
            float dist = b.extents.magnitude * 1.55f;
            cam.transform.position = Origin + new Vector3(0, 1.2f, -dist);
            cam.transform.LookAt(Origin);
        }

        void Update()
        {
            if (model == null) return;
            // 24 degrees per second of unscaled time, so the model keeps turning while
            // Time.timeScale is 0, as under the boss pause.
            yaw += 24 * Time.unscaledDeltaTime;
            model.transform.rotation = Quaternion.Euler(shownKey >= 10 ? 0 : 10, yaw, 0);   // a soldier stands upright
        }

        /// <summary>
        /// Shared by every model, so a newly shown subject starts at the angle the last one had
        /// reached.
        /// </summary>
        private float yaw = 35;
        private int shownSkin = -1, shownKey = -1;
        private static readonly Vector3 Origin = new Vector3(0, 9000, 0);   // far away from the fight
    }
}
