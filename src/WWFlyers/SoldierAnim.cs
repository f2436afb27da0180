/*
 * Animates infantry and builds their bodies. SoldierAnim loads a shared Animator controller in
 * Start and puts a scaled rifle, or a class's swapped gun, in the right hand. Each frame it turns
 * horizontal movement, firing timers and round-end state into Animator parameters and a rest-layer
 * weight. It also adds a SoldierAim, which reads AimWeight in LateUpdate and tilts the chest after
 * the animation has posed it. Corpse.Spawn clones a dying unit's rig into a script-free copy that
 * plays a death clip and expires on a timer under a shared cap. SoldierClasses holds the three
 * class stat blocks, the saved player choice and hashed bot assignment, and builds bots with
 * MakeBot, which picks a body, tints it or swaps its weapon, then records team and type with Mark.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Drives the soldier's Animator (movement, aim, Shoot/Hit/Salute/Grenade triggers) and
    /// holds a rifle in the right hand. Root motion stays off: clips are in place.
    /// </summary>
    public class SoldierAnim : MonoBehaviour
    {
        /// <summary>Local offset of the rifle in hand, in units of the soldier's height.</summary>
        public static Vector3 RiflePos = Vector3.zero;

        /// <summary>Rifle local rotation while aiming.</summary>
        public static Vector3 AimEuler = new Vector3(5f, 227f, 245f);
        /// <summary>Rifle local rotation while held at rest.</summary>
        public static Vector3 HoldEuler = new Vector3(40f, 147f, 180f);
        /// <summary>Rifle length as a fraction of the soldier's height (head top to toe).</summary>
        public static float RifleFraction = 0.55f;

        /// <summary>
        /// Parameter names are hashed once and shared by every instance, so the per-frame SetFloat
        /// and SetBool calls skip a string lookup.
        /// </summary>
        private static readonly int pSpeed = Animator.StringToHash("Speed");
        private static readonly int pAim = Animator.StringToHash("Aim");
        private static readonly int pShoot = Animator.StringToHash("Shoot");
        private static readonly int pShootIdx = Animator.StringToHash("ShootIdx");
        private static readonly int pHit = Animator.StringToHash("Hit");
        private static readonly int pHitIdx = Animator.StringToHash("HitIdx");
        private static readonly int pSalute = Animator.StringToHash("Salute");
        private static readonly int pGrenade = Animator.StringToHash("Grenade");
        /// <summary>
        /// Current weight of Animator layer 1, the rest hold: 1 at rest, eased toward 0 while
        /// aiming or saluting, and also the blend factor between the hold and aim rifle rotations.
        /// </summary>
        private float holdW = 1f;
        /// <summary>
        /// Time at which the salute fires; -1 means no delay has been drawn yet for the current
        /// round end.
        /// </summary>
        private float saluteAt = -1f;

        public GameObject rifle;
        /// <summary>Held in place: movement speed reads as zero.</summary>
        public bool seated;

        /// <summary>
        /// Static, so it is loaded once and reused by all soldiers; only the first successful Start
        /// pays for Resources.Load.
        /// </summary>
        private static RuntimeAnimatorController ctrl;
        private Animator an;
        private Damageable dmg;
        private Transform handR;
        private Transform rifleT;
        /// <summary>
        /// Position from the previous Update, used to measure ground speed from displacement rather
        /// than from any physics velocity.
        /// </summary>
        private Vector3 last;
        private float spd;
        /// <summary>
        /// Aiming continues until this time after a shot or grenade, even when not engaged.
        /// </summary>
        private float aimUntil;
        private bool engaged;

        /// <summary>
        /// Set only at the end of a successful Start; Update and the public entry points return
        /// early while it is false, which also keeps them from touching a null Animator.
        /// </summary>
        private bool ready;
        private bool saluted;

        private void Start()
        {
            // With no Animator in the hierarchy, ready stays false and the component does nothing
            // from then on.
            an = GetComponentInChildren<Animator>();
            if (an == null)
            {
                return;
            }

            // In batch mode the Animator is switched off and ready stays false, so no animation
            // work runs headless.
            if (Application.isBatchMode)
            {
                an.enabled = false;
                return;
            }
            if (ctrl == null)
            {
                ctrl = Resources.Load<RuntimeAnimatorController>("SoldierAnimator");
            }
            if (ctrl == null)
            {
                Debug.LogWarning("SoldierAnimator controller missing: run WW Flyers > Build Soldier Animator");
                an.enabled = false;
                return;
            }
            an.runtimeAnimatorController = ctrl;
            an.applyRootMotion = false;
            // Off-screen soldiers keep advancing their state machine but skip writing bone
            // transforms.
            an.cullingMode = AnimatorCullingMode.CullUpdateTransforms;

            // The hand bone is found by exact name; without it no rifle is attached and rifleT
            // stays null, which Update and SoldierAim both tolerate.
            foreach (Transform t in GetComponentsInChildren<Transform>())
            {
                if (t.name == "hand.R")
                {
                    handR = t;
                    break;
                }
            }
            if (rifle != null && handR != null)
            {
                AttachRifle();
            }

            // Starting Move at a random normalized time keeps a group's walk cycles out of step.
            an.Play("Move", 0, Random.value);
            last = transform.position;
            ready = true;
            // SoldierAim is added only after AttachRifle so it receives the final held transform,
            // which is the swapped gun's holder when one is used.
            SoldierAim sa = gameObject.AddComponent<SoldierAim>();
            sa.anim = this;
            sa.an = an;
            sa.held = rifleT;
            dmg = GetComponent<Damageable>();
            if (dmg != null)
            {
                // Hits reported through Damageable play a hit reaction; OnDestroy removes the
                // handler again.
                dmg.Damaged += OnDamaged;
            }
        }

        private void OnDestroy()
        {
            if (dmg != null)
            {
                dmg.Damaged -= OnDamaged;
            }
        }

        /// <summary>
        /// Instantiates the rifle under the hand, strips its colliders and moves it to the hand's
        /// layer, measures its largest world extent, optionally swaps in a class gun, then scales
        /// it to RifleFraction of the soldier's height. Example: height 4.3 and fraction 0.55 give
        /// a 2.365-unit target, so a rifle measured at 1.0 gets localScale 2.365.
        /// </summary>
        private void AttachRifle()
        {
            GameObject r = Instantiate(rifle, handR);

            foreach (Collider col in r.GetComponentsInChildren<Collider>())
            {
                Destroy(col);
            }
            foreach (Transform t in r.GetComponentsInChildren<Transform>())
            {
                t.gameObject.layer = handR.gameObject.layer;
            }

            rifleT = r.transform;
            Bounds bounds = new Bounds();
            bool first = true;
            // Bounds start from the first renderer's world bounds rather than the default box at
            // the origin, which would otherwise be encapsulated and inflate the size.
            foreach (Renderer mr in r.GetComponentsInChildren<Renderer>())
            {
                if (first)
                {
                    bounds = mr.bounds;
                    first = false;
                }
                else
                {
                    bounds.Encapsulate(mr.bounds);
                }
            }
            // Size is taken from the stock rifle before any swap; after a swap the same scale goes
            // on the holder, whose contents SwapForHeld sized against the stock rifle's bounds.
            float size = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
            SoldierKind k = GetComponent<SoldierKind>();
            FootGear.Gun held = k != null ? SoldierClasses.Ww1Held(k.team, k.type) : null;
            if (held != null)
            {
                r = SwapForHeld(r, held);
                rifleT = r.transform;
            }

            // Soldier height in world units: head top to toe, 4.3 if the bones are missing.
            float height = 4.3f;
            Transform head = null;
            Transform toe = null;
            foreach (Transform t in GetComponentsInChildren<Transform>())
            {
                if (t.name == "Head_end")
                {
                    head = t;
                }
                else if (t.name == "toe.L")
                {
                    toe = t;
                }
            }
            if (head != null && toe != null)
            {
                // Height is floored at 1 so a collapsed pose cannot shrink the rifle to nothing.
                height = Mathf.Max(1f, Mathf.Abs(head.position.y - toe.position.y));
            }

            // A rifle with no renderers yields zero size and keeps its prefab scale instead of
            // dividing by zero.
            if (size > 1e-3f)
            {
                rifleT.localScale = Vector3.one * (height * RifleFraction / size);
            }
            // RiflePos is in soldier heights; dividing by the hand's world scale turns it into
            // hand-local units, with a floor on the divisor against a zero scale. With RiflePos at
            // zero this is just the hand origin.
            rifleT.localPosition = RiflePos * height / Mathf.Max(1e-4f, handR.lossyScale.x);
            // Starts in the rest pose; Update then blends between HoldEuler and AimEuler each
            // frame.
            rifleT.localRotation = Quaternion.Euler(HoldEuler);
        }

        /// <summary>
        /// Replaces the stock rifle with another gun's mesh: scaled by the ratio of the two
        /// guns' lengths and centred where the stock rifle's bounds were.
        /// </summary>
        private GameObject SwapForHeld(GameObject rifleArt, FootGear.Gun held)
        {
            FootGear.Gun stock = FootGear.I.ww1;
            // Resetting the stock rifle to identity lets its bounds be read in mid's space without
            // AttachRifle's scale and rotation.
            rifleArt.transform.localPosition = Vector3.zero;
            rifleArt.transform.localRotation = Quaternion.identity;
            rifleArt.transform.localScale = Vector3.one;
            // mid is a new identity child of the hand and becomes the held object; AttachRifle
            // scales and positions it after this returns.
            Transform mid = new GameObject("Held Gun").transform;
            mid.SetParent(handR, false);
            mid.gameObject.layer = handR.gameObject.layer;
            Bounds shape = UnitFactory.LocalBounds(rifleArt, mid);

            GameObject g = Instantiate(held.prefab, mid);
            // Colliders, rigidbodies and child renderers named Mount or Mount Frame are removed so
            // only the gun body shows and nothing takes part in physics; the root's own renderer
            // is kept even if so named.
            foreach (Collider c in g.GetComponentsInChildren<Collider>())
            {
                Destroy(c);
            }
            foreach (Rigidbody body in g.GetComponentsInChildren<Rigidbody>())
            {
                Destroy(body);
            }
            foreach (Renderer r in g.GetComponentsInChildren<Renderer>())
            {
                if (r.gameObject != g && (r.name == "Mount" || r.name == "Mount Frame"))
                {
                    Destroy(r);
                }
            }
            int layer = handR.gameObject.layer;
            foreach (Transform t in g.GetComponentsInChildren<Transform>())
            {
                t.gameObject.layer = layer;
            }

            // Undo the stock rifle's hold rotation and apply the held gun's own.
            g.transform.localRotation = Quaternion.Inverse(Quaternion.Euler(stock.euler)) *
                                        Quaternion.Euler(held.euler) *
                                        (held.keepRot ? held.prefab.transform.localRotation : Quaternion.identity);
            g.transform.localPosition = Vector3.zero;
            g.transform.localScale = Vector3.one;
            Bounds raw = UnitFactory.LocalBounds(g, mid);
            // The new gun's x extent is made to match the stock rifle's x extent scaled by the
            // ratio of their configured lengths. Example: stock width 1.2, held.length 0.9 and
            // stock.length 1.2 give a 0.9 target, and a raw width of 3 gives factor 0.3.
            float factor = (shape.size.x * (held.length / Mathf.Max(0.01f, stock.length))) /
                           Mathf.Max(1e-3f, raw.size.x);
            g.transform.localScale = Vector3.one * factor;
            // Offsetting by the scaled raw centre puts the resized gun's bounds centre where the
            // stock rifle's was.
            g.transform.localPosition = shape.center - raw.center * factor;
            // Deactivating first hides the stock rifle this frame, because Destroy only takes
            // effect at the end of the frame.
            rifleArt.SetActive(false);
            Destroy(rifleArt);
            return mid.gameObject;
        }

        // 0..1 weight of the procedural chest aim: zero unless aiming, fading in as the hold layer fades out.
        public float AimWeight
        {
            get
            {
                // Checked in this order so that an, which is null before Start succeeds, is read
                // only once ready is true. Example: halfway through the hold-layer fade, holdW is
                // 0.5 and the weight is 0.5.
                if (!ready || saluted || !an.GetBool(pAim))
                {
                    return 0f;
                }
                return 1f - holdW;
            }
        }

        public void OnShoot()
        {
            if (!ready)
            {
                return;
            }
            // Each shot restarts a 1.6 s aim window from now, so steady fire keeps the soldier
            // aiming.
            aimUntil = Time.time + 1.6f;
            // Shoot is triggered only when layer 0 is already in the Aim state, so shots during
            // the move-to-aim transition play no shoot clip; ShootIdx is 0, 1 or 2.
            if (an.GetCurrentAnimatorStateInfo(0).IsName("Aim"))
            {
                an.SetInteger(pShootIdx, Random.Range(0, 3));
                an.SetTrigger(pShoot);
            }
        }

        /// <summary>
        /// Engagement holds the aim for as long as it stays on, unlike the timed window from
        /// OnShoot.
        /// </summary>
        public void SetEngaged(bool on)
        {
            engaged = on;
        }

        private void OnDamaged(float amount)
        {
            if (!ready || (dmg != null && dmg.Dead))
            {
                return;
            }
            // HitIdx picks one of five reactions, 0 to 4; dead soldiers get none.
            an.SetInteger(pHitIdx, Random.Range(0, 5));
            an.SetTrigger(pHit);
        }

        /// <summary>Triggers the grenade throw and keeps the soldier aiming for a moment.</summary>
        public void OnGrenade()
        {
            if (!ready)
            {
                return;
            }
            // The grenade window lasts 2.2 s, longer than the 1.6 s after a shot.
            aimUntil = Time.time + 2.2f;
            an.SetTrigger(pGrenade);
        }

        private void Update()
        {
            if (!ready)
            {
                return;
            }
            // A zero frame time, as when paused, would divide by zero in the speed calculation
            // below.
            if (Time.deltaTime <= 0f)
            {
                return;
            }

            Vector3 pos = transform.position;
            // Only horizontal displacement counts, so falling or climbing does not read as
            // running.
            Vector3 step = pos - last;
            step.y = 0f;
            last = pos;
            float vel = step.magnitude / Time.deltaTime;
            // Frame-rate-independent smoothing: the step fraction is 1 - e^(-10·dt), about 0.18 at
            // 50 fps. Seated soldiers read zero directly.
            spd = seated ? 0f : Mathf.Lerp(spd, vel, 1f - Mathf.Exp(-10f * Time.deltaTime));

            bool over = MatchManager.RoundOver;
            if (over)
            {
                // Survivors salute after a short, staggered pause; the dead just fall.
                MatchManager mm = MatchManager.I;
                if (!saluted)
                {
                    if (saluteAt < 0f)
                    {
                        // Each soldier draws its own delay of 0.8 to 3.5 s, which staggers the
                        // salutes.
                        saluteAt = Time.time + Random.Range(0.8f, 3.5f);
                    }
                    else if (Time.time >= saluteAt)
                    {
                        // Without a Damageable, a soldier counts as alive only if it has a
                        // SoldierKind, which then also supplies its team for the winner check.
                        bool alive = dmg != null ? !dmg.Dead : GetComponent<SoldierKind>() != null;
                        // Only the winning team salutes, or everyone when the winner is Neutral or
                        // there is no MatchManager; other soldiers fail this test on every frame
                        // after their delay.
                        if (alive && (mm == null || mm.Winner == Team.Neutral || mm.Winner == (dmg != null ? dmg.team : GetComponent<SoldierKind>().team)))
                        {
                            saluted = true;
                            an.SetTrigger(pSalute);
                        }
                    }
                }
            }
            else
            {
                // Resetting here re-arms the salute for the next round end.
                saluteAt = -1f;
                saluted = false;
            }

            // Aiming needs a reason, either engaged or inside the aim window, plus a speed under
            // 1.5 and a round still running; moving faster drops the aim pose.
            bool firing = (engaged || Time.time < aimUntil) && spd < 1.5f && !over;
            an.SetFloat(pSpeed, spd);
            an.SetBool(pAim, firing);
            // Layer 1 holds the rifle at rest; it fades out while aiming or saluting.
            float weightHand = (firing || saluted) ? 0f : 1f;
            // At 6 per second, holdW goes from 1 to 0 in about 0.17 s.
            holdW = Mathf.MoveTowards(holdW, weightHand, Time.deltaTime * 6f);
            an.SetLayerWeight(1, holdW);
            if (rifleT != null)
            {
                if (saluted)
                {
                    // While saluting, the rifle's world rotation is eased at rate 8 toward one
                    // whose forward axis points straight up and whose up axis points behind the
                    // soldier, turned 90° about its own y axis.
                    rifleT.rotation = Quaternion.Slerp(rifleT.rotation, Quaternion.LookRotation(Vector3.up, -transform.forward) * Quaternion.Euler(0f, 90f, 0f), 1f - Mathf.Exp(-8f * Time.deltaTime));
                }
                else
                {
                    // holdW doubles as the blend here: 1 gives HoldEuler and 0 gives AimEuler, so
                    // the rifle turns in step with the layer fade.
                    rifleT.localRotation = Quaternion.Slerp(Quaternion.Euler(AimEuler), Quaternion.Euler(HoldEuler), holdW);
                }
            }
        }
    }

    /// <summary>
    /// Tilts the chest so the held weapon pitches toward level, on top of the animation,
    /// weighted by the soldier's aim weight.
    /// </summary>
    public class SoldierAim : MonoBehaviour
    {
        /// <summary>
        /// Set by SoldierAnim.Start right after AddComponent; held is null when no rifle was
        /// attached.
        /// </summary>
        public SoldierAnim anim;
        public Animator an;
        public Transform held;
        private Transform chest;
        /// <summary>
        /// The bone lookup happens once, on the first frame with aim weight; a null result then
        /// stops all later tilting.
        /// </summary>
        private bool looked;
        private float nextLog;

        /// <summary>Weapon pitch in degrees that counts as level.</summary>
        public static float LevelAt;

        /// <summary>
        /// Runs in LateUpdate so the rotation is applied after the Animator has written this
        /// frame's pose.
        /// </summary>
        private void LateUpdate()
        {
            if (anim == null || an == null || !an.enabled)
            {
                return;
            }
            float w = anim.AimWeight;
            // Weights of 0.01 or less skip all work, including the bone lookup.
            if (w <= 0.01f)
            {
                return;
            }
            if (!looked)
            {
                looked = true;
                // Only humanoid rigs get a chest bone; Spine is the fallback when no Chest bone is
                // mapped.
                chest = an.isHuman ? an.GetBoneTransform(HumanBodyBones.Chest) ?? an.GetBoneTransform(HumanBodyBones.Spine) : null;
            }
            if (chest == null)
            {
                return;
            }
            // Without a held rifle, use the first mesh named weapon_ and take its longest axis as the barrel.
            Vector3 axis = Vector3.right;
            Transform gun = held;
            if (gun == null)
            {
                foreach (MeshRenderer mr in an.GetComponentsInChildren<MeshRenderer>())
                {
                    if (!mr.name.StartsWith("weapon_"))
                    {
                        continue;
                    }
                    MeshFilter mf = mr.GetComponent<MeshFilter>();
                    if (mf == null || mf.sharedMesh == null)
                    {
                        continue;
                    }
                    Vector3 ext = mf.sharedMesh.bounds.size * 0.5f;
                    gun = mr.transform;
                    // Takes the local axis with the largest half-extent: x wins ties with y or z,
                    // and y wins ties with z.
                    axis = ext.x >= ext.y && ext.x >= ext.z ? Vector3.right : ext.y >= ext.z ? Vector3.up : Vector3.forward;
                    break;
                }
                if (gun == null)
                {
                    return;
                }
            }
            // The chosen axis in world space; its sign is fixed against the chest below.
            Vector3 fwd = gun.TransformDirection(axis).normalized;
            // Point the axis from the chest toward the gun's mesh centre.
            Vector3 tgt = gun.position;
            MeshFilter fMesh = gun.GetComponent<MeshFilter>();
            if (fMesh != null && fMesh.sharedMesh != null)
            {
                tgt = gun.TransformPoint(fMesh.sharedMesh.bounds.center);
            }
            else
            {
                Renderer rMesh = gun.GetComponentInChildren<Renderer>();
                if (rMesh != null)
                {
                    tgt = rMesh.bounds.center;
                }
            }
            // Flipping makes fwd point from the chest outward toward the gun, so the pitch is read
            // along the direction away from the body.
            if (Vector3.Dot(fwd, tgt - chest.position) < 0f)
            {
                fwd = -fwd;
            }
            Vector3 flat = fwd;
            flat.y = 0f;
            // fwd is unit length, so a squared horizontal part under 0.3 means |y| above about
            // 0.84, a pitch steeper than about 57°.
            if (flat.sqrMagnitude < 0.3f)
            {   // too steep to read a heading
                return;
            }
            // Pitch in degrees, positive when the weapon points above horizontal; the clamp keeps
            // rounding just past ±1 out of Asin.
            float pitch = Mathf.Asin(Mathf.Clamp(fwd.y, -1f, 1f)) * Mathf.Rad2Deg;
            // Debug output every 3 seconds while the demo director runs.
            if (DemoDirector.Active && Time.time > nextLog)
            {
                nextLog = Time.time + 3f;
                Debug.Log("[aim] " + name + " gun " + gun.name + " axis " + axis + " elev " + pitch.ToString("F1") + " yawOff " + Vector3.SignedAngle(transform.forward, flat, Vector3.up).ToString("F0") + " w " + w.ToString("F2"));
            }
            // Example: a gun 25° above level, with LevelAt 0 and weight 0.5, tilts the chest
            // 12.5°; offsets beyond ±40° are capped.
            pitch -= LevelAt;
            pitch = Mathf.Clamp(pitch, -40f, 40f);
            // A positive rotation about up × heading pitches the chest down toward the heading, so
            // a gun above level is brought down and one below is raised.
            Vector3 tiltAxis = Vector3.Cross(Vector3.up, flat.normalized);
            // Premultiplying applies the tilt in world space on top of the animated rotation.
            chest.rotation = Quaternion.AngleAxis(pitch * w, tiltAxis) * chest.rotation;
        }
    }

    /// <summary>
    /// A fallen soldier: the unit's rig cloned at death and played into a die clip. It sinks
    /// into the ground after 9 s and is removed at 13 s; the oldest go first above the cap.
    /// </summary>
    public class Corpse : MonoBehaviour
    {
        /// <summary>
        /// Live corpses in spawn order, shared by all instances; index 0 is the oldest, and pruning
        /// removes it first.
        /// </summary>
        private static readonly System.Collections.Generic.List<Corpse> alive = new System.Collections.Generic.List<Corpse>();
        private float born;

        public static void Spawn(Transform unit)
        {
            // A unit needs at least one child; the first child is taken as the visual body.
            if (Application.isBatchMode || unit == null || unit.childCount == 0)
            {
                return;
            }
            Transform body = unit.GetChild(0);
            // Only rigs with a running, controlled Animator get a corpse.
            Animator srcAnim = body.GetComponentInChildren<Animator>();
            if (srcAnim == null || srcAnim.runtimeAnimatorController == null || !srcAnim.enabled)
            {
                return;
            }
            GameObject clone = Instantiate(body.gameObject, body.position, body.rotation);
            clone.name = "Corpse";
            // The clone sits at the scene root, so it is given the body's lossyScale to keep its
            // size without the scaled parents.
            clone.transform.localScale = body.lossyScale;
            // Scripts and colliders on the copy are destroyed immediately, before they can run
            // Start or collide, leaving rig, renderers and Animator.
            foreach (MonoBehaviour mb in clone.GetComponentsInChildren<MonoBehaviour>())
            {
                DestroyImmediate(mb);
            }
            foreach (Collider c in clone.GetComponentsInChildren<Collider>())
            {
                DestroyImmediate(c);
            }
            Animator an = clone.GetComponentInChildren<Animator>();
            // Layers 1 and 2 are zeroed so only the base layer's death clip shows; DeathIdx picks
            // one of five, 0 to 4.
            an.SetLayerWeight(1, 0f);
            an.SetLayerWeight(2, 0f);
            an.SetInteger("DeathIdx", Random.Range(0, 5));
            an.SetTrigger("Die");
            Corpse corpse = clone.AddComponent<Corpse>();
            corpse.born = Time.time;
            alive.Add(corpse);
            // Prune the oldest ones above the cap.
            const int corpsePruneAbove = 40;
            while (alive.Count > corpsePruneAbove)
            {
                // Entries may already be destroyed, hence the null check; RemoveAt drops the entry
                // either way, so the later OnDestroy finds nothing left to remove.
                if (alive[0] != null)
                {
                    Destroy(alive[0].gameObject);
                }
                alive.RemoveAt(0);
            }
        }

        private void OnDestroy()
        {
            // Keeps the list free of corpses removed by their own timer or by other means.
            alive.Remove(this);

        }

        private void Update()
        {
            float age = Time.time - born;
            // From 9 s to 13 s the body sinks at 0.6 units per second, about 2.4 units in all,
            // before it is destroyed.
            if (age > 9f)
            {
                transform.position += Vector3.down * 0.6f * Time.deltaTime; // gentle settle into the ground
            }
            if (age > 13f)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>One soldier class's stats and menu text.</summary>
    public class SoldierStats
    {
        public string name;
        public string gunName;
        public string blurb;
        public float health;
        public float walk;
        public float sprint;
        public float fireRate;
        public float damage;
        public float armour;
        public float spread;
        public float bulletSpeed;
        public float grenadeEvery;
        public bool scope;
        /// <summary>
        /// range and zoomFov have defaults, so only classes that override them, here the sniper,
        /// need to set them.
        /// </summary>
        public float range = 500f;
        public float zoomFov = 22f;

    }

    /// <summary>Team and class of a soldier unit: -1 for plain infantry, otherwise the class index.</summary>
    public class SoldierKind : MonoBehaviour
    {
        public Team team;
        public int type = SoldierClasses.BotInfantry; // BotInfantry: the plain group soldier on both sides
    }

    /// <summary>
    /// The three infantry classes (Assault / Machine Gunner / Sniper) and how soldier units are built for them.
    /// </summary>
    public static class SoldierClasses
    {
        /// <summary>
        /// Indexed by a class's integer value, either SoldierClass cast to int or a SoldierKind
        /// type of 0 or above, so reordering entries changes which stats each class gets.
        /// </summary>
        public static readonly SoldierStats[] All = new SoldierStats[]
        {
            new SoldierStats
            {
                name = "ASSAULT",
                gunName = "SUBMACHINE GUN",
                health = 100f, walk = 6f, sprint = 9.6f, fireRate = 14f, damage = 4.5f, armour = 0.25f, spread = 1.5f,
                bulletSpeed = 315f, grenadeEvery = 2.2f,
                blurb = "Fast on his feet with a submachine gun and plenty of grenades. Rushes trenches and clears infantry up close."
            },
            new SoldierStats
            {
                name = "MACHINE GUNNER",
                gunName = "MACHINE GUN",
                health = 150f, walk = 4.5f, sprint = 7.2f, fireRate = 11f, damage = 6.5f, armour = 0.5f, spread = 1.0f,
                bulletSpeed = 335f, grenadeEvery = 3.5f,
                blurb = "Tough and slow, with a heavy machine gun that holds a line and hurts armour twice as much as the others."
            },
            new SoldierStats
            {
                name = "SNIPER",
                gunName = "RIFLE",
                health = 80f, walk = 5.4f, sprint = 8.8f, fireRate = 1.4f, damage = 40f, armour = 0.6f, spread = 0.05f,
                bulletSpeed = 290f, grenadeEvery = 5f, scope = true, range = 1100f, zoomFov = 8f,
                blurb = "One shot, one kill: a scoped rifle (right mouse to look through it, G for grenades). Picks men off from far away, but can't take much."
            }
        };

        /// <summary>
        /// -1 marks the plain group soldier; the type &gt;= 0 checks below keep it out of class
        /// lookups.
        /// </summary>
        public const int BotInfantry = -1;

        public static SoldierStats Of(SoldierClass c)
        {
            // Out-of-range class values are clamped to the first or last entry instead of
            // throwing.
            return All[Mathf.Clamp((int)c, 0, All.Length - 1)];
        }

        public static SoldierClass Chosen
        {
            // A missing preference defaults to 1, the MACHINE GUNNER entry; stored values outside
            // the array are clamped on read, and the setter saves at once.
            get { return (SoldierClass)Mathf.Clamp(PlayerPrefs.GetInt("ww_soldier_class", 1), 0, All.Length - 1); }
            set { PlayerPrefs.SetInt("ww_soldier_class", (int)value); PlayerPrefs.Save(); }
        }

        /// <summary>Which infantry type a bot spawns as: 60% plain infantry, 15% Assault, 15% Machine Gunner, 10% Sniper, hashed from the network id so every peer agrees.</summary>
        public static int BotTypeFor(ushort netId)
        {
            // The id times a fixed constant, in wrapping uint arithmetic, keeps bits 16 and up and
            // is reduced mod 100 to a bucket 0–99, the same on every peer. Example: netId 1 gives
            // 0x9E37 = 40503, bucket 3, plain infantry.
            uint h = (uint)(netId * 0x9E3779B1u >> 16) % 100u;
            if (h < 60u)
            {
                return BotInfantry;
            }
            if (h < 75u)
            {
                return 0;
            }
            return h < 90u ? 1 : 2;
        }

        /// <summary>A bot's class from another stretch of the same network id hash.</summary>
        public static SoldierClass BotPlayerClassFor(ushort netId)
        {
            // Example: netId 1 gives 0x9E3 = 2531 after the 20-bit shift, and 2531 mod 3 = 2, the
            // third entry.
            return (SoldierClass)((uint)(netId * 0x9E3779B1u >> 20) % (uint)All.Length);
        }

        /// <summary>
        /// Puts the class's held weapon mesh on every renderer named weapon_ in the body.
        /// </summary>
        public static void SwapHeld(GameObject art, Team t, SoldierClass c)
        {
            // Nothing changes when FootGear has no instance, art is null, or HeldFor returns no
            // mesh for this era, team and class.
            Mesh swap = FootGear.I != null && art != null ? FootGear.I.HeldFor(MatchRules.CurrentEra, t, c) : null;
            if (swap == null)
            {
                return;
            }
            // Inactive renderers are included; only the shared mesh is replaced, and materials
            // stay as they were.
            foreach (MeshRenderer mr in art.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (mr.name.StartsWith("weapon_"))
                {
                    MeshFilter mf = mr.GetComponent<MeshFilter>();
                    if (mf != null)
                    {
                        mf.sharedMesh = swap;
                    }
                }
            }
        }

        /// <summary>Creates one soldier: the era's class body when there is one, otherwise the team's group soldier tinted for the class, and records team and type on it.</summary>
        public static GameObject MakeBot(Team t, int type, string name, Vector3 pos, Quaternion rot)
        {
            BattleCatalog cat = BattleCatalog.I;
            // Allies get the allies soldier; any other team gets the central soldier.
            GameObject groupSoldier = t == Team.Allies ? cat.alliesSoldier : cat.centralSoldier;
            // Plain infantry, with type -1, never asks for a class body.
            GameObject classBody = type >= 0 && FootGear.I != null ? FootGear.I.BodyFor(MatchRules.CurrentEra, t, (SoldierClass)type) : null;
            GameObject go = UnitFactory.Make(classBody != null ? classBody : groupSoldier, name, cat.unitScale, cat.soldierYaw, pos, rot, t, false);
            // Both follow-ups act on the unit's first child and exclude each other: a group
            // soldier is tinted for its class, while a class body gets its weapon mesh swapped.
            if (type >= 0 && classBody == null && go.transform.childCount > 0)
            {
                TintWW1(go.transform.GetChild(0).gameObject, t, (SoldierClass)type);
            }
            if (type >= 0 && classBody != null && go.transform.childCount > 0)
            {
                SwapHeld(go.transform.GetChild(0).gameObject, t, (SoldierClass)type);
            }
            Mark(go, t, type);
            return go;
        }

        /// <summary>Records a soldier's class and team on the unit root.</summary>
        public static void Mark(GameObject go, Team t, int type)
        {
            // An existing SoldierKind is reused, so marking twice overwrites it rather than adding
            // a second component.
            SoldierKind k = go.GetComponent<SoldierKind>();
            if (k == null) k = go.AddComponent<SoldierKind>();
            k.type = type;
            k.team = t;
        }

        public static FootGear.Gun Ww1Held(Team t, int type)
        {
            // Returns null for plain infantry, any era other than WW1, or when FootGear has no
            // instance; AttachRifle then keeps the stock rifle.
            if (type < 0 || MatchRules.CurrentEra != Era.WW1 || FootGear.I == null)
            {
                return null;
            }
            FootGear.Gun gun = FootGear.I.For(Era.WW1, t, (SoldierClass)type);
            // A gun that is missing, has no prefab or uses the stock rifle's prefab also gives
            // null, so no swap is made for an identical gun.
            if (gun == null || gun.prefab == null || gun.prefab == FootGear.I.ww1.prefab)
            {
                return null;
            }
            return gun;
        }

        /// <summary>
        /// Tints the default group soldier's uniform, webbing and helmet for the team and class.
        /// </summary>
        public static void TintWW1(GameObject art, Team team, SoldierClass c)
        {
            // Support-class soldiers and null art keep their original colours.
            if (art == null || c == SoldierClass.Support)
            {
                return;
            }
            // Example for Allies Assault: the base (0.30, 0.40, 0.18), lerped 45% toward (0.72,
            // 0.66, 0.46), gives about (0.49, 0.52, 0.31). Every other class replaces the base
            // outright with a brown.
            Color uniform = team == Team.Allies ? new Color(0.30f, 0.40f, 0.18f) : new Color(0.42f, 0.43f, 0.45f);
            if (c == SoldierClass.Assault)
            {
                uniform = Color.Lerp(uniform, new Color(0.72f, 0.66f, 0.46f), 0.45f);
            }
            else
            {
                uniform = team == Team.Allies ? new Color(0.36f, 0.29f, 0.16f) : new Color(0.30f, 0.28f, 0.20f);
            }
            // Scaling a Color also scales its alpha (0.68 here, 0.8 for the helmet colour), which
            // is why alpha is set back to 1.
            Color webBuff = uniform * 0.68f;
            Color ghillie = c == SoldierClass.Sniper ? new Color(0.22f, 0.24f, 0.13f) : uniform * 0.8f;
            webBuff.a = ghillie.a = 1f;
            foreach (Renderer r in art.GetComponentsInChildren<Renderer>())
            {
                // Renderer.materials returns this renderer's own copies, so the changes only stick
                // because the array is assigned back afterwards.
                Material[] ms = r.materials;
                for (int i = 0; i < ms.Length; i++)
                {
                    Material m = ms[i];
                    if (!m.HasProperty("_Color"))
                    {
                        continue;
                    }
                    // Instanced materials carry an "(Instance)" suffix.
                    string matName = m.name.Replace(" (Instance)", "");
                    // Matched on the material name: an ending of Outfit 1 takes the uniform
                    // colour, Outfit 2 the webbing colour, and any name containing Helmet the
                    // helmet colour.
                    if (matName.EndsWith("Outfit 1"))
                    {
                        m.SetColor("_Color", uniform);
                    }
                    else if (matName.EndsWith("Outfit 2"))
                    {
                        m.SetColor("_Color", webBuff);
                    }
                    else if (matName.Contains("Helmet"))
                    {
                        m.SetColor("_Color", ghillie);
                    }
                }
                r.materials = ms;
            }
        }
    }

    /// <summary>Marks a truck that can carry troops; its passengers are trimmed down to a count.</summary>
    public class TransportMark : MonoBehaviour
    {
        public List<GameObject> passengers = new List<GameObject>();
        public bool troops;

        /// <summary>
        /// Removes passengers from the end of the list until n remain, destroying each non-null
        /// one; an n at or above the count changes nothing, and zero or less empties the list.
        /// </summary>
        public void SetPassengerCount(int n)
        {
            while (passengers.Count > n)
            {
                GameObject g = passengers[passengers.Count - 1];
                passengers.RemoveAt(passengers.Count - 1);
                if (g != null)
                {
                    Destroy(g);
                }
            }
        }
    }
}
