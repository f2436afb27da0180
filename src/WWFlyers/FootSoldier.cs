using UnityEngine;
using UnityEngine.InputSystem;

namespace WWFlyers {
    /// <summary>
    /// The on-foot game. A pilot who bails out falls, then opens a parachute: steer
    /// it with the movement controls, hold S to go down faster, aim and fire with the
    /// mouse. Once landed he is a one-man infantry shooter with infinite ammo and a
    /// grenade on a cooldown.
    /// </summary>
    public class FootSoldier : MonoBehaviour {
        /// <summary>
        /// Set in Begin; cleared in OnDestroy only by the soldier that set it.
        /// </summary>
        public static FootSoldier Local { get; private set; }

        /// <summary>Stand-alone auto-play (-autobail).</summary>
        public static readonly bool AutoPlay = Net.NetSession.HasArg("-autobail");
        public bool OnGround => phase == Phase.Ground;
        /// <summary>Full health; the HUD shows health against it.</summary>
        public const float MaxHealth = 100f;

        public const float MinBailAltitude = 35f;

        enum Phase { Falling, Chute, Ground }
        Phase phase = Phase.Falling;
        Human human;
        Damageable dmg;
        Owner owner;
        SoldierAnim anim;
        BoxCollider box;
        CapsuleCollider probe;
        Camera cam;
        float camNear, camFov;

        // The fall: the plane's speed and what gravity does to it.
        Vector3 vel;
        float yaw, pitch;
        float openAt;
        float graceUntil;
        float vy;
        const float JumpSpeed = 4.6f;
        const float Gravity = 11f;
        // Per-class numbers live in SoldierClasses; Begin reads the pilot's pick.
        SoldierClass cls = SoldierClass.Support;
        SoldierStats st = SoldierClasses.Of(SoldierClass.Support);
        bool scoped;
        float scopeT;
        const float RegenDelay = 6f, RegenRate = 9f;
        public const float RegenStill = 1f;
        /// <summary>
        /// Starting at -99 allows regen right away and keeps the landing banner hidden before
        /// landing.
        /// </summary>
        float lastHit = -99f, lastMoved;
        float nextShot, nextGrenade;
        float hurtFlash, recoil;
        float bob;                 // walking cadence
        Transform viewGun;
        Vector3 viewGunBase;
        float viewKick;
        Vector3 muzzleLocal;
        float k = 2.4f;
        float H = 4.3f;            // this soldier's standing height
        bool grounded = true;
        bool atLine;               // dropped at the enemy front line
        float landedAt = -99f;
        bool client;               // the local pilot while a host is serving
        float seenHealth;          // last health value, to catch client-side hits
        public const float GrenadeRange = 40f;
        readonly System.Collections.Generic.List<Renderer> hidden = new System.Collections.Generic.List<Renderer>();
        readonly System.Collections.Generic.List<Renderer> unarmed = new System.Collections.Generic.List<Renderer>();
        bool animAlways;
        Renderer[] canopyR;
        Material[] canopyOrig;
        Material canopyFade;
        float canopyAlpha = 1f;
        GUIStyle big, small, centreSmall;
        /// <summary>Where the left elbow sits beside the view, in metres from the camera.</summary>
        public static Vector3 ElbowAt = new Vector3(-0.30f, -0.48f, 0.05f);
        /// <summary>Skin shading for the left hand colour.</summary>
        public static float HandShade = 0.85f;

        static readonly System.Collections.Generic.List<ObstacleMap.Obstacle> near =
            new System.Collections.Generic.List<ObstacleMap.Obstacle>();
        /// <summary>
        /// A buffer shared by every soldier, so Collide never allocates.
        /// </summary>
        static readonly Collider[] overlap = new Collider[16];

        float WalkSpeed => st.walk;
        float SprintSpeed => st.sprint;
        float FireRate => st.fireRate;
        float Damage => st.damage;
        float ArmourFactor => st.armour;
        float BulletSpeed => st.bulletSpeed;
        float GrenadeCooldown => st.grenadeEvery;

        /// <summary>Start straight on the ground, for the stand-alone ground test.</summary>
        public void BeginOnGround(Human h) {
            // Begin sets the falling state and a 15° look down. The pitch is then levelled, Land
            // moves straight to the ground, and atLine is set last for the landing banner.
            Begin(h, Vector3.zero);
            pitch = 0f;                       // the ground test aims at the horizon, not down
            Land(transform.position, chute: false);
            atLine = true;
        }

        /// <param name="planeVel">The plane's velocity, so the jump carries on forwards.</param>
        public void Begin(Human h, Vector3 planeVel) {
            human = h;
            Local = this;
            client = Net.NetSession.IsClientMode;
            cls = SoldierClasses.Chosen;
            st = SoldierClasses.Of(cls);

            dmg = GetComponent<Damageable>();
            owner = GetComponent<Owner>();
            anim = GetComponent<SoldierAnim>();
            box = GetComponent<BoxCollider>();
            // k is units per metre, taking the model's standing height as 1.8 m. A box 4.3 tall
            // gives k ≈ 2.39, so a 4 m/s walk becomes about 9.6 units/s. The Max(1, ...) keeps a
            // very small box from shrinking k below 1/1.8.
            if (box != null) {
                H = Mathf.Max(1f, box.size.y);   // the model's own standing height,
                k = H / 1.8f;                    // and every metre constant with it
            }
            // Immunity lasts through the whole fall and is lifted only in TickGround, 2 s after
            // landing.
            dmg.Immune = true;            // the AA never lights on a pilot hanging in the chute
            dmg.Chuting = true;
            dmg.Damaged += OnDamaged;
            seenHealth = dmg.Health;

            if (anim != null) anim.seated = true;       // hanging in the chute: seated pose
            phase = Phase.Falling;
            vel = planeVel * 0.6f;                       // bail out forwards, not down
            // The canopy also opens sooner if the pilot drops within 45 units of the terrain (see
            // TickAir).
            openAt = Time.time + 1f;                     // canopy opens itself after a second
            yaw = transform.eulerAngles.y;
            pitch = 15f;

            var p = new GameObject("FootProbe");
            // Layer 2 is Unity's Ignore Raycast layer, so no raycast hits the probe.
            p.layer = 2; p.transform.SetParent(transform, false);
            probe = p.AddComponent<CapsuleCollider>();
            probe.isTrigger = true;
            probe.radius = 0.35f * k;
            probe.height = H;
            probe.center = Vector3.up * H * 0.5f;

            cam = Camera.main;
            if (cam != null) { camNear = cam.nearClipPlane; camFov = cam.fieldOfView; }
            if (!FootAuto.On) { Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false; }
        }

        void OnDestroy() {
            if (Local == this) Local = null;
            if (dmg != null) dmg.Damaged -= OnDamaged;
            if (viewGun != null) {
                // The arm's materials are per-soldier copies, so they are destroyed with it.
                // BuildViewModel always adds "LeftArm", and it must be found before the holder
                // goes.
                foreach (var r in viewGun.Find("LeftArm").GetComponentsInChildren<Renderer>()) Destroy(r.sharedMaterial);   // the tint's copies
                Destroy(viewGun.gameObject);
            }
            if (cam != null) {
                cam.nearClipPlane = camNear;
                cam.fieldOfView = camFov;
                // The death camera starts only when the soldier died while the match is still
                // being played.
                if (dmg != null && dmg.Dead && MatchManager.I != null && MatchManager.I.State == MatchState.Playing)
                    FootDeathCam.Begin(cam, transform.position);
            }
        }

        void OnDamaged(float amount) {
            lastHit = Time.time;
            // A 15-point hit adds 0.25 + 0.5 = 0.75, capped at 1. Update fades it at 1.2 per
            // second, so a full flash lasts about 0.83 s.
            hurtFlash = Mathf.Min(1f, hurtFlash + 0.25f + amount / 30f);
            // The body is shown again before the pilot is removed, so the rifle and body are
            // visible at death.
            if (dmg.Health <= 0f) ShowBody();   // Die will destroy the whole pilot next frame
        }

        /// <summary>Called by MatchManager just before it destroys this soldier for good.</summary>
        public void AboutToDie() { ShowBody(); }

        // -- accessors ------------------------------------------------------------

        /// <summary>Phase as a plain byte, so the net frame does not have to spell the enum.</summary>
        public byte NetPhase => (byte)phase;
        public float Yaw => yaw;
        public float Pitch => pitch;

        /// <summary>The view point, in world space.</summary>
        public Vector3 EyePos => transform.position + Vector3.up * H * 0.92f;
        public SoldierStats Stats => st;

        // -- the ground fight ---------------------------------------------------

        public float UnitsPerMetre => k;

        bool Live {
            get {
                var m = MatchManager.I;
                return m != null && m.State == MatchState.Playing && !GameUI.UiBlocking && !HelpCard.IsOpen
                    && !dmg.Dead;
            }
        }

        /// <summary>Look: the mouse, and on a pad the right stick at a fixed rate.</summary>
        Vector2 LookDelta() {
            Vector2 d = Vector2.zero;
            var mouse = Mouse.current;
            if (mouse != null && Cursor.lockState == CursorLockMode.Locked)
                d += mouse.delta.ReadValue() * 0.09f;
            var pad = Gamepad.current;
            if (pad != null) {                         // live XInput / PlayStation pad
                var s = pad.rightStick.ReadValue();
                // The dead zone of 0.02 on the squared length is about 0.14 of stick travel.
                if (s.sqrMagnitude > 0.02f) d += s * 150f * Time.deltaTime;         // deg/s at full stick
            } else if (Joystick.current != null) {     // generic flight stick
                d += Controls.PadLook() * 150f * Time.deltaTime;
            }
            // Auto-play replaces all other look input; FootAuto.look is in degrees per second.
            if (FootAuto.On) d = FootAuto.look * Time.deltaTime;
            return d;
        }

        bool FireHeld => Controls.Held(Act.FootFire) || (Controls.JoystickOnly && Controls.HeldPad(Act.PlaneFire));

        bool GrenadePressed
            => Controls.Pressed(Act.FootGrenade) || (Controls.JoystickOnly && Controls.PressedPad(Act.Bomb));

        bool JumpPressed
            => Controls.Pressed(Act.FootJump) || (Controls.JoystickOnly && Controls.PressedPad(Act.Camera));

        /// <summary>Movement in local axes: x = strafe, y = forwards. Keys, an analogue
        /// stick or a flight stick, all additive.</summary>
        Vector2 MoveInput() {
            Vector2 m = new Vector2(Controls.Axis(Act.FootLeft, Act.FootRight), Controls.Axis(Act.FootBack, Act.FootForward));
            var pad = Gamepad.current;
            if (pad != null) {
                var s = pad.leftStick.ReadValue();
                if (s.sqrMagnitude > 0.02f) m += s;
            } else if (Joystick.current != null) {
                var s = Joystick.current.stick.ReadValue();
                if (s.sqrMagnitude > 0.02f) m += s;
            }
            if (AutoPlay) m = new Vector2(0f, 1f);
            // FootAuto comes last, so it overrides AutoPlay's steady walk forwards.
            if (FootAuto.On) m = FootAuto.move;
            // Keys held together with a stick can exceed 1, so the total is clamped. W+D gives
            // (1,1), length 1.41, clamped to 1.
            return Vector2.ClampMagnitude(m, 1f);
        }

        void Update() {
            if (dmg == null || dmg.Dead) return;
            float dt = Time.deltaTime;
            bool live = Live;
            // The host applies the damage, so a client sees only its health fall. A drop of more
            // than 0.5 counts as a hit. Regen raises health, so it never triggers this. seenHealth
            // is refreshed every frame, so each drop is mirrored once.
            if (client && dmg.Health < seenHealth - 0.5f)
                OnDamaged(seenHealth - dmg.Health);   // the server decided; mirror the hurt flash
            seenHealth = dmg.Health;

            if (live) {
                // look first, so the whole fall is steered by the same mouse
                Vector2 look = LookDelta();
                // The scope slows the look in proportion to its zoom. A zoom FOV of 20 gives 20/72
                // ≈ 0.28, kept between 0.08 and 0.5.
                if (scoped) look *= Mathf.Clamp(st.zoomFov / 72f, 0.08f, 0.5f);  // slower look through the scope
                yaw += look.x;
                // The mouse's upward y is subtracted because a positive pitch looks down.
                pitch = Mathf.Clamp(pitch - look.y, -80f, 80f);
            }
            hurtFlash = Mathf.MoveTowards(hurtFlash, 0f, dt * 1.2f);

            // Re-capture the cursor whenever the fight is live.
            if (live && !FootAuto.On && Cursor.lockState != CursorLockMode.Locked) {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            // Return to the plane is offered only in the air and only to a pilot. Busy stops a
            // second fade from stacking while one runs.
            if (live && phase != Phase.Ground && human != null && human.role == PlayerRole.Pilot
                && JumpPressed && !ScreenFade.Busy) {
                // back to the plane
                var h = human;
                ScreenFade.Run(() => { if (MatchManager.I != null) MatchManager.I.ReturnToPlane(h); });
            }

            switch (phase) {
                case Phase.Falling: TickAir(dt, live, false); break;
                case Phase.Chute:   TickAir(dt, live, true); break;
                case Phase.Ground:  TickGround(dt, live); break;
            }
        }

        void TickAir(float dt, bool live, bool chute) {
            var pos = transform.position;
            float ground = BattleCatalog.TerrainHeight(pos.x, pos.z);
            // The canopy opens at whichever comes first, the one-second timer or 45 units above
            // the terrain. That height is not scaled by k.
            if (!chute && (Time.time >= openAt || pos.y - ground < 45f)) {
                phase = Phase.Chute;
                chute = true;
                Chute.AttachCanopy(transform, true);   // open the canopy
            }

            Vector2 m = live ? MoveInput() : Vector2.zero;

            if (!chute) {
                // capped terminal fall, a little air drag on the forward speed
                vel.y = Mathf.Max(vel.y - 22f * dt, -36f);
                float drag = Mathf.Exp(-0.5f * dt);
                vel.x *= drag; vel.z *= drag;
            } else {
                // the chute: gentle glide, S dives it, and you steer with the same controls
                float sink = 3f * k * (m.y < -0.3f ? 1.9f : 1f);
                vel.y = Mathf.MoveTowards(vel.y, -sink, 30f * dt);
                Vector3 fwd = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
                Vector3 right = Quaternion.Euler(0, yaw, 0) * Vector3.right;
                // Pulling back only dives; the chute never drifts backwards.
                Vector3 want = (fwd * Mathf.Max(0f, m.y) + right * m.x) * 3.2f * k;     // drift
                vel.x = Mathf.MoveTowards(vel.x, want.x, 4f * k * dt);
                vel.z = Mathf.MoveTowards(vel.z, want.z, 4f * k * dt);

                // the pilot still has the trigger: the plane stops firing once you are out,
                // so pulling it on the way down is how you pick off whatever is beneath you
                if (chute && live && !MatchManager.RoundOver) {
                    recoil = Mathf.MoveTowards(recoil, 0f, dt * 6f);
                    if ((FireHeld || AutoPlay || FootAuto.fire) && Time.time >= nextShot) {
                        // With a fire rate of 10, a round leaves every 0.1 s. At most one round
                        // fires per frame, so a rate above the frame rate is capped by it.
                        nextShot = Time.time + 1f / FireRate;
                        ShootFromChute();
                    }
                }
            }

            var p = pos + vel * dt;
            ClampToField(ref p);
            transform.rotation = Quaternion.Euler(0, yaw, 0);
            float nextGround = BattleCatalog.TerrainHeight(p.x, p.z);
            // Touching within 0.05 of the ground ahead lands the pilot, snapped to the terrain
            // height.
            if (p.y <= nextGround + 0.05f) Land(new Vector3(p.x, nextGround, p.z), true);
            else transform.position = p;
        }

        void Land(Vector3 at, bool chute = true) {
            // chute == false: a pilot starting on his feet, no canopy to drop
            phase = Phase.Ground;
            landedAt = Time.time;
            graceUntil = Time.time + 2f;
            transform.rotation = Quaternion.Euler(0, yaw, 0);
            transform.position = at;
            vel = Vector3.zero; vy = 0f; grounded = true;
            dmg.Chuting = false;
            // The canopy is found by name and removed. A grounded chute is laid 2.2 m behind the
            // pilot.
            var can = transform.Find(Chute.CanopyName);
            if (can != null) Destroy(can.gameObject);
            if (chute) Chute.SpawnGround(at - transform.forward * 2.2f * k);
            if (anim != null) anim.seated = false;
            HideBody();
            BuildViewGun();
            // Landing keeps the view within ±20°, so the ground fight does not start looking
            // steeply down from the chute.
            pitch = Mathf.Clamp(pitch, -20f, 20f);
        }

        void TickGround(float dt, bool live) {
            if (dmg.Immune && Time.time >= graceUntil) { dmg.Immune = false; }
            // a soldier who is moving cannot genuinely be "at rest" any more
            if (!grounded || vel.x * vel.x + vel.z * vel.z > 0.25f * k * k) lastMoved = Time.time;

            // Regenerate after a while unhurt and standing still; the host decides for clients.
            if (!client && !dmg.Immune && Time.time - lastHit > RegenDelay && Time.time - lastMoved > RegenStill
                && dmg.Health < dmg.maxHealth)
                dmg.SetHealthFraction((dmg.Health + RegenRate * dt) / dmg.maxHealth);

            // When the round is over, movement and firing stop, but regen above still runs.
            if (MatchManager.RoundOver) return;

            // movement
            Vector2 m = live ? MoveInput() : Vector2.zero;
            // Sprinting needs the stick or keys over 0.3 forwards. A joystick-only player with no
            // sprint button bound sprints by pushing past 0.92.
            bool sprint = live && (Controls.Held(Act.FootSprint) || FootAuto.sprint
                                   || (Controls.JoystickOnly && !Controls.HasPad(Act.FootSprint) && m.y > 0.92f))
                          && m.y > 0.3f;
            Quaternion face = Quaternion.Euler(0, yaw, 0);
            Vector3 wish = face * new Vector3(m.x, 0f, m.y) * (sprint ? SprintSpeed : WalkSpeed) * k;
            // Air control is weak: 3 m/s² instead of 14 on the ground.
            float accel = grounded ? 14f : 3f;
            vel = Vector3.MoveTowards(vel, wish, accel * k * dt);

            // jump
            if (grounded && live && JumpPressed) { vy = JumpSpeed * k; grounded = false; }

            Vector3 p = transform.position + vel * dt;
            float ground = BattleCatalog.TerrainHeight(p.x, p.z);
            if (!grounded) {
                vy -= Gravity * k * dt;
                p.y += vy * dt;
                if (p.y <= ground) { p.y = ground; grounded = true; vy = 0; }
            } else p.y = ground;           // stick to the floor, up hills and down

            Collide(ref p);
            ClampToField(ref p);
            // Collide and the clamp may have moved p sideways, so the floor height is read again
            // at the final spot.
            if (grounded) p.y = BattleCatalog.TerrainHeight(p.x, p.z);   // re-read after clamp
            transform.position = p;
            transform.rotation = face;

            // walking cadence, also the view's telegraph of movement
            float speed = new Vector2(vel.x, vel.z).magnitude;
            // LateUpdate uses bob·π, so the bounce (cos²) repeats once per unit of bob. Walking at
            // 4 m/s adds 2.4 per second, which is 2.4 bounces a second.
            bob += (speed / k) * dt * (sprint ? 0.5f : 0.6f);   // cycles per metre

            if (!live) return;

            // fire
            recoil = Mathf.MoveTowards(recoil, 0f, dt * 6f);
            if ((FireHeld || AutoPlay || FootAuto.fire) && Time.time >= nextShot) {
                nextShot = Time.time + 1f / FireRate;
                Shoot(speed);
            }

            // The right button zooms on a scoped rifle, so a fresh press of it there
            // does not also throw a grenade.
            var mouse = Mouse.current;
            bool zooming = mouse != null && Cursor.lockState == CursorLockMode.Locked && mouse.rightButton.isPressed;
            scoped = st.scope && (zooming || FootAuto.scope);
            // A scoped class does not throw on the right-button press that starts the zoom.
            // AutoPlay and FootAuto throw as soon as the cooldown allows.
            if ((GrenadePressed && !(st.scope && mouse != null && mouse.rightButton.wasPressedThisFrame))
                || AutoPlay || FootAuto.grenade) {
                if (Time.time >= nextGrenade) { nextGrenade = Time.time + GrenadeCooldown; Throw(); }
            }
        }

        // Push out of overlapping colliders, sideways only, then out of ground units.
        void Collide(ref Vector3 p) {
            if (probe != null) {
                float r = probe.radius;
                // The capsule's bottom sphere starts 0.4 m (scaled) above the feet, so edges lower
                // than that are not pushed against.
                Vector3 a = p + Vector3.up * (r + 0.4f * k), b = p + Vector3.up * (H - r);
                // Only layer 29 and the city layer are tested. Triggers are ignored, so our own
                // trigger probe is never returned. The shared buffer holds 16, and any further
                // overlaps are not pushed out that frame.
                for (int n = Physics.OverlapCapsuleNonAlloc(a, b, r, overlap, (1 << 29) | (1 << CityBuilder.CityLayer), QueryTriggerInteraction.Ignore), i = 0; i < n; i++) {
                    var c = overlap[i];
                    if (Physics.ComputePenetration(probe, p, Quaternion.identity,
                                                   c, c.transform.position, c.transform.rotation,
                                                   out var dir, out var dist)) {
                        // Pushes are horizontal only; height comes from the terrain snap
                        // afterwards.
                        dir.y = 0f;
                        if (dir.sqrMagnitude > 0.0001f) p += dir.normalized * dist;
                    }
                }
            }
            GroundUnit.PushOut(ref p, 0.5f * k, transform);
        }

        void ClampToField(ref Vector3 p) {
            var m = MatchManager.I;
            if (m == null) return;
            // The pilot is kept 5 units inside the field bounds.
            p.x = Mathf.Clamp(p.x, -m.boundsX + 5f, m.boundsX - 5f);
            p.z = Mathf.Clamp(p.z, -m.boundsZ + 5f, m.boundsZ - 5f);
        }

        /// <summary>Where we are looking from: the pilot's head, in world space.</summary>
        Vector3 Eye => transform.position + Vector3.up * H * 0.92f;
        /// <summary>
        /// Recoil is subtracted from pitch, so it raises the aim.
        /// </summary>
        Quaternion View => Quaternion.Euler(pitch - recoil, yaw, 0f);

        /// <summary>Fire one infantry round from the muzzle towards what the view
        /// centre is on, with recoil, view kick and a muzzle flash.</summary>
        void Shoot(float speed) {
            var eye = Eye;
            var look = View;
            var aim = look * Vector3.forward;
            // find what the view centre is on, then fire at it from the barrel
            float range = st.range;
            var to = eye + aim * range;
            if (Physics.Raycast(eye, aim, out var rh, range, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                to = rh.point;
            var from = viewGun != null ? viewGun.TransformPoint(muzzleLocal)
                                       : eye + look * new Vector3(0.2f, -0.25f, 1f) * k;
            // Fire from the eye when the target is less than one unit ahead of the muzzle along
            // the aim, or behind it, so the round does not fly back or sideways.
            if (Vector3.Dot(to - from, aim) < 1f) from = eye;

            // Spread: the class's own on the ground, wider in the air, tighter through
            // the scope, and more while walking (twice that for a scoped rifle).
            float spread = (grounded ? st.spread : 2.5f)
                           * (scoped ? 0.2f : 1f)
                           + Mathf.Clamp01(speed / (WalkSpeed * k)) * 1.2f * (st.scope ? 2f : 1f);
            var rot = Quaternion.LookRotation(to - from)
                      * Quaternion.Euler(Random.Range(-spread, spread) * 0.5f,
                                         Random.Range(-spread, spread) * 0.5f, 0f);
            // The round lives long enough to cover the class range, and never less than 1.5 s.
            // Range 300 at speed 400 gives 0.75 s, raised to 1.5.
            FireRound(from, rot, Vector3.zero, Mathf.Max(1.5f, st.range / BulletSpeed));

            // Each shot adds 0.35° of recoil, up to 3°, and it decays at 6°/s. View subtracts it
            // from pitch, so the aim climbs, and the crosshair gap widens by 3 px per degree.
            recoil = Mathf.Min(recoil + 0.35f, 3f);
            viewKick = 1f;

            if (FxLibrary.I != null && FxLibrary.I.muzzleFlash != null && Random.value < 0.5f)
                FxLibrary.Spawn(FxLibrary.I.muzzleFlash, from + aim * 0.3f, 0.25f, 0.35f);
        }

        /// <summary>Spawn one round: on a client a visual plus a shot sent to the host,
        /// on the host the real projectile.</summary>
        void FireRound(Vector3 from, Quaternion rot, Vector3 inherited, float life) {
            if (client) {
                if (MatchManager.RoundOver) return;
                Tracer.FireVisual(from, rot * Vector3.forward, BulletSpeed, 0.13f, inherited, life);
                // the host applies the damage for this shot
                if (Net.NetSession.I != null) Net.NetSession.I.SendFootShot(from, rot * Vector3.forward);
                return;
            }
            var p = Tracer.Fire(from, rot, owner, BulletSpeed, Damage, inherited, life, 0.13f, true);
            if (p != null) p.armour = ArmourFactor;
        }

        /// <summary>A round fired from the parachute, aimed where the camera looks.</summary>
        void ShootFromChute() {
            if (cam == null) return;
            var ray = new Ray(cam.transform.position, cam.transform.forward);
            var to = ray.origin + ray.direction * 600f;
            float nearest = 600f;
            // Our own body and canopy are skipped, and the nearest other hit within 600 units is
            // the target. The 600 is not scaled by k.
            foreach (var h in Physics.RaycastAll(ray, 600f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) {
                if (h.collider.transform.IsChildOf(transform)) continue;
                if (h.distance >= nearest) continue;
                nearest = h.distance; to = h.point;
            }
            var from = transform.position + Vector3.up * H * 0.6f;     // from the chest
            from += (to - from).normalized * 0.8f * k;    // clear of our own suspension
            float spread = 2.2f;
            var rot = Quaternion.LookRotation(to - from)
                      * Quaternion.Euler(Random.Range(-spread, spread) * 0.5f,
                                         Random.Range(-spread, spread) * 0.5f, 0f);
            // The round inherits the chute's velocity.
            FireRound(from, rot, vel, 1.5f);
            recoil = Mathf.Min(recoil + 0.35f, 3f);
            if (anim != null) anim.OnShoot();
        }

        /// <summary>Toss a grenade - locally, or through the host when running as a client.</summary>
        void Throw() {
            var eye = Eye;
            var dir = View * Vector3.forward;
            var from = eye + dir * 0.6f * k + Vector3.up * 0.1f * k;
            // Cap the point at the throw's own range.
            float range = GrenadeRange * k;
            Vector3 to;
            if (Physics.Raycast(eye, dir, out var hit, range, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) {
                to = hit.point;
            } else {
                // march the ray until it goes under the ground
                to = eye + dir * range;
                // If nothing is hit, the ray is stepped every 2 units until it meets the terrain.
                // The horizontal distance is then held to the throw range.
                float step = 2f;
                for (float d = step; d <= range; d += step) {
                    var q = eye + dir * d;
                    if (q.y <= BattleCatalog.TerrainHeight(q.x, q.z)) { to = q; break; }
                }
                var flat = to - eye; flat.y = 0;
                if (flat.magnitude > range) to = eye + flat.normalized * range;
            }
            // The target is never below the terrain.
            to.y = Mathf.Max(to.y, BattleCatalog.TerrainHeight(to.x, to.z));

            // toss at 10 m/s horizontal, the flight time kept between 0.5 and 1.8 s
            var fl = to - from;
            // Example with k = 2.5: a target 50 units away gives 50 / 25 = 2 s, clamped to 1.8. A
            // target 3 units away gives 0.12 s, raised to 0.5.
            float secs = Mathf.Clamp(new Vector2(fl.x, fl.z).magnitude / (10f * k), 0.5f, 1.8f);
            float gdrop = -Physics.gravity.y;
            // A ballistic throw that reaches `to` after exactly `secs` under Physics.gravity: the
            // vertical speed adds ½·g·secs to cancel the drop. Example: 20 units flat, secs 0.8
            // and g 9.81 give an up speed of 3.92 + fl.y / 0.8.
            var vel = new Vector3(fl.x / secs, fl.y / secs + 0.5f * gdrop * secs, fl.z / secs);
            if (client) { if (Net.NetSession.I != null) Net.NetSession.I.SendFootGrenade(from, vel); }
            else Grenade.Launch(from, vel, owner, false);
        }

        // -- the body -----------------------------------------------------------

        /// <summary>Hide the body while the ground view is up: weapons carried on it are
        /// switched off, every other mesh is set to cast shadows only. Particle effects
        /// are left alone.</summary>
        void HideBody() {
            // Only renderers that are on now are handled. Rifles are switched off into `unarmed`,
            // and the rest become shadows-only into `hidden`. This method runs again every 20
            // frames. Renderers it already handled are then off or shadows-only, so they are
            // skipped and never listed twice.
            foreach (var r in GetComponentsInChildren<Renderer>()) if (r.enabled) {
                if (r is ParticleSystemRenderer) continue;
                if (IsRifle(r.transform)) { r.enabled = false; unarmed.Add(r); continue; }
                // A renderer that was already shadows-only is never listed, so ShowBody does not
                // turn it to On.
                if (r.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly) continue;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                hidden.Add(r);
            }
        }

        /// <summary>Is this part of a weapon carried on the body? Walks up to the soldier,
        /// judging by name.</summary>
        bool IsRifle(Transform t) {
            // The walk stops at the soldier, so names above it never count.
            for (; t != null && t != this.transform; t = t.parent) {
                string s = t.name.ToLowerInvariant();
                if (s.Contains("rifle") || s.Contains("weapon")
                    || s.Contains("garand") || s.Contains("98k")) return true;
            }
            return false;
        }

        void ShowBody() {
            // Hidden renderers go back to On, whatever mode they had before HideBody.
            foreach (var r in hidden) if (r != null) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            hidden.Clear();
            foreach (var r in unarmed) if (r != null) r.enabled = true;
            unarmed.Clear();
        }

        void BuildViewGun() {
            // A second Land does not build a second gun.
            if (cam == null || viewGun != null) return;          // bail-outs land twice
            viewGun = BuildViewModel(cam.transform, MatchRules.CurrentEra, dmg.team, k,
                                      out muzzleLocal, out viewGunBase, cls);
            // The near plane is restored from camNear in OnDestroy.
            cam.nearClipPlane = 0.05f * k;     // the rifle sits close to the lens
        }

        /// <summary>A pilot's rifle in front of a camera: the era's gun for this team and
        /// class, and a left arm reaching forward under the barrel. The whole model is
        /// scaled by `k`.</summary>
        public static Transform BuildViewModel(Transform camT, Era era, Team team, float k,
                                                out Vector3 muzzleLocal, out Vector3 basePos,
                                                SoldierClass cls = SoldierClass.Support) {
            var gear = FootGear.I;
            FootGear.Gun g = gear != null ? gear.For(era, team, cls) : null;
            var holder = new GameObject("ViewGun").transform;
            holder.SetParent(camT, false);

            float want = FitGun(holder, g, k, out float top);
            // The gun is centred on the holder, so its front end is at +want/2 on z. g.muzzle
            // moves the muzzle along it, and the point sits 30% of the way up to the top.
            muzzleLocal = new Vector3(0f, top * 0.3f, want * 0.5f * (g != null ? g.muzzle : 1f));
            basePos = (g != null ? g.offset : new Vector3(0.22f, -0.24f, 0.55f)) * k;
            holder.localPosition = basePos;
            BuildLeftArm(holder, want, g, era, team, k);
            return holder;
        }

        /// <summary>Fit a rifle to its gear length (0.95 m without gear). Returns that
        /// length so the caller can put the muzzle at its end.</summary>
        public static float FitGun(Transform holder, FootGear.Gun g, float k, out float top) {
            GameObject gun;
            if (g != null && g.prefab != null) {
                gun = Object.Instantiate(g.prefab, holder);
            } else {
                // no gear loaded: a plain barrel, so the game still runs standalone
                gun = GameObject.CreatePrimitive(PrimitiveType.Cube);
                gun.transform.SetParent(holder, false);
                gun.transform.localScale = new Vector3(0.08f, 0.1f, 1f);
            }
            // The view gun sits at the lens, so its colliders are removed before the eye raycasts
            // in Shoot and Throw can hit it. DestroyImmediate clears them before the bounds are
            // measured below.
            foreach (var c in gun.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(c);
            foreach (var rb in gun.GetComponentsInChildren<Rigidbody>()) Object.DestroyImmediate(rb);
            foreach (var r in gun.GetComponentsInChildren<Renderer>()) {
                if (r.gameObject == gun) continue;
                var n = r.name;
                // Renderers named Mount or Mount Frame are removed at once, so LocalBounds below
                // does not count them. The root's own renderer is always kept.
                if (n == "Mount" || n == "Mount Frame") { Object.DestroyImmediate(r); continue; }
            }
            foreach (var r in gun.GetComponentsInChildren<Renderer>()) {
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                r.receiveShadows = false;
            }
            gun.transform.localRotation = Quaternion.Euler(g != null ? g.euler : Vector3.zero)
                * (g != null && g.keepRot && g.prefab != null ? g.prefab.transform.localRotation
                                                              : Quaternion.identity);
            gun.transform.localPosition = Vector3.zero;
            gun.transform.localScale = Vector3.one;

            // Bounds are measured at unit scale, then the gun is scaled so its z length equals
            // `want`. A 2-unit barrel with want 0.95 × 2.4 = 2.28 gives s = 1.14. Offsetting by
            // -center·s centres it on the holder.
            var b = UnitFactory.LocalBounds(gun, holder);
            // The floor keeps a flat model from dividing by zero.
            float barrel = Mathf.Max(0.001f, b.size.z);               // the barrel runs along z in the rig
            float want = (g != null ? g.length : 0.95f) * k;
            float s = want / barrel;
            gun.transform.localScale = Vector3.one * s;
            gun.transform.localPosition = -b.center * s;
            top = (b.max.y - b.center.y) * s;
            return want;
        }

        /// <summary>The second arm, forward of the grip, reaching in under the
        /// barrel: a hand of three blocks, then wrist, cuff and sleeve up to the
        /// elbow, tinted for the team.</summary>
        static void BuildLeftArm(Transform holder, float want, FootGear.Gun g,
                                 Era era, Team team, float k) {
            var gear = FootGear.I;
            var look = gear != null ? gear.ArmFor(era, team) : null;
            if (look == null) look = new FootGear.ArmLook();   // no material: the primitives

            Transform arm = new GameObject("LeftArm").transform;
            arm.SetParent(holder, false);

            var sleeveMat = ArmMaterial(look.sleeveMat, look.sleeve);
            var sleeveDark = ArmMaterial(look.sleeveMat, look.sleeve * 0.78f);
            var handMat = ArmMaterial(look.handMat,
                Color.Lerp(look.hand, new Color(0.82f, 0.64f, 0.52f), 0.5f) * HandShade);
            // where the hand closes on the gun
            float drop = (g != null ? g.gripDrop : 0.05f) * k;
            float gripHalf = (g != null ? g.gripHalf : 0.03f) * k;
            Vector3 grip = new Vector3(0f, -drop, want * (g != null ? g.frontGrip : 0.3f));
            // The hand is at least 0.09 m wide and wraps thicker grips. A gripHalf of 0.03 gives
            // 0.105 m.
            float reach = Mathf.Max(0.09f * k, gripHalf * 2f + 0.045f * k);

            Part(arm, PrimitiveType.Cube, handMat,                 // back of the hand
                 grip + new Vector3(-0.012f * k, -0.016f * k, 0f), Quaternion.Euler(0f, 0f, -6f),
                 new Vector3(reach, 0.03f * k, 0.095f * k));
            Part(arm, PrimitiveType.Cube, handMat,                 // the thumb, up over the top
                 grip + new Vector3(gripHalf + 0.013f * k, 0.012f * k, 0f), Quaternion.Euler(0f, 0f, 10f),
                 new Vector3(0.024f, 0.062f, 0.088f) * k);
            Part(arm, PrimitiveType.Cube, handMat,                 // and under the barrel
                 grip + new Vector3(-gripHalf - 0.013f * k, 0.006f * k, 0.012f * k), Quaternion.Euler(0f, 0f, -8f),
                 new Vector3(0.024f, 0.034f, 0.07f) * k);

            // Wrist, then forearm to the elbow at the pilot's side.
            var wrist = grip + new Vector3(-0.045f * k, -0.030f * k, -0.055f * k);
            // ElbowAt is in camera space. The holder is a child of the camera with no rotation or
            // scale, so subtracting its position puts the elbow in holder space.
            var elbow = ElbowAt * k - holder.localPosition;   // the elbow in holder space
            var limb = (elbow - wrist).normalized;

            Limb(arm, handMat, wrist - limb * 0.02f * k, wrist + limb * 0.02f * k, 0.032f * k);
            Limb(arm, sleeveDark, wrist + limb * 0.015f * k, wrist + limb * 0.06f * k, 0.047f * k);
            Limb(arm, sleeveMat, wrist + limb * 0.055f * k, elbow, 0.043f * k);
            UnitFactory.TintForTeam(arm.gameObject, team);
            Object.Destroy(sleeveMat); Object.Destroy(sleeveDark); Object.Destroy(handMat);   // the tint gave each part its own copy
        }

        /// <summary>One limb's material, cloned from the shared one so a
        /// colour change stops here and does not repaint every soldier in the
        /// battle. The colour `c` is used as the caller picked it.</summary>
        static Material ArmMaterial(Material src, Color c) {
            // Without a source material, the Standard shader is used. The texture is cleared so
            // the colour alone shows.
            var m = src != null ? new Material(src) : new Material(Shader.Find("Standard"));
            if (src != null) m.name = src.name;
            if (m.HasProperty("_MainTex")) m.mainTexture = null;
            if (m.HasProperty("_Color")) m.color = c;
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.08f);
            return m;
        }

        static Transform Part(Transform parent, PrimitiveType type, Material mat,
                              Vector3 pos, Quaternion rot, Vector3 scale) {
            var o = GameObject.CreatePrimitive(type);
            Object.DestroyImmediate(o.GetComponent<Collider>());
            o.transform.SetParent(parent, false);
            o.transform.localPosition = pos;
            o.transform.localRotation = rot;
            o.transform.localScale = scale;
            var r = o.GetComponent<Renderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            r.receiveShadows = false;
            return o.transform;
        }

        /// <summary>A cylinder from a to b: the Cylinder primitive is 2 units tall
        /// and 1 wide, so the scale below undoes that.</summary>
        static void Limb(Transform parent, Material mat, Vector3 a, Vector3 b, float radius) {
            var d = b - a;
            // Example: a limb 0.3 long has a y scale of 0.15.
            Part(parent, PrimitiveType.Cylinder, mat, (a + b) * 0.5f,
                 Quaternion.FromToRotation(Vector3.up, d),
                 new Vector3(radius * 2f, d.magnitude * 0.5f, radius * 2f));
        }

        // -- camera -------------------------------------------------------------

        void LateUpdate() {
            // Once an Animator has a controller, it is set to always animate, so the body keeps
            // moving while its renderers are only shadows.
            if (!animAlways) {
                var an = GetComponentInChildren<Animator>();
                if (an != null && an.runtimeAnimatorController != null) {
                    an.cullingMode = UnityEngine.AnimatorCullingMode.AlwaysAnimate;
                    animAlways = true;
                }
            }
            if (cam == null || dmg == null || dmg.Dead) return;
            var m = MatchManager.I;
            // Outside play the first-person view is dropped and the full body is shown.
            if (m == null || m.State != MatchState.Playing) {
                // out of play: put the body and its rifle back on show
                if (viewGun != null) viewGun.gameObject.SetActive(false);
                if (hidden.Count > 0 || unarmed.Count > 0) ShowBody();
                return;
            }
            float dt = Time.deltaTime;

            if (phase != Phase.Ground) {
                // Third person while in the air: behind, above and to the right of the pilot.
                var head = transform.position + Vector3.up * H * 1.6f;
                // The chase camera sits 9 m behind, 3.2 m up and 1.6 m right of a point 1.6
                // standing heights up. Its pitch is kept between -10° and 70°.
                var look = Quaternion.Euler(Mathf.Clamp(pitch, -10f, 70f), yaw, 0f);
                var from = head - look * Vector3.forward * 9f * k
                           + Vector3.up * 3.2f * k
                           + look * Vector3.right * 1.6f * k;
                // keep it off the ground when we drop low
                float floor = BattleCatalog.TerrainHeight(from.x, from.z) + 1f;
                if (from.y < floor) from.y = floor;
                // The exponential ease does not depend on frame rate: 63% of the gap closes in 1/8
                // s.
                cam.transform.position = Vector3.Lerp(cam.transform.position, from,
                                                      1f - Mathf.Exp(-8f * dt));
                cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, look,
                                                          1f - Mathf.Exp(-10f * dt));
                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 65f, 3f * dt);
                CanopyFade(dt);
                return;
            }

            // first person, with a walking head bob while on the ground
            float stride = new Vector2(vel.x, vel.z).magnitude / (WalkSpeed * k);
            float cosB = Mathf.Cos(bob * Mathf.PI);
            // There is a side sway of 0.03 m and a bounce of 0.045 m, scaled by speed relative to
            // walking (up to 1) and zero in the air.
            Vector3 local = new Vector3(Mathf.Sin(bob * Mathf.PI) * 0.03f, cosB * cosB * 0.045f, 0f)
                            * k * Mathf.Clamp01(stride) * (grounded ? 1f : 0f);
            cam.transform.position = Eye + View * local;
            cam.transform.rotation = View;

            // zoom in and out with the scope
            scopeT = Mathf.MoveTowards(scopeT, scoped ? 1f : 0f, dt * 6f);
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView,
                                         Mathf.Lerp(72f, st.zoomFov, scopeT),
                                         10f * dt);
            // The gun is hidden past 60% zoom, the same point at which OnGUI switches to the scope
            // overlay.
            if (viewGun != null) viewGun.gameObject.SetActive(scopeT < 0.6f);

            // Keep our own equipment off-screen. Cheap to redo, and not every frame.
            if (UnityEngine.Time.frameCount % 20 == 0 && dmg.Health > 0f) HideBody();

            if (viewGun != null) {
                viewKick = Mathf.MoveTowards(viewKick, 0f, dt * 12f);
                // a little kick back toward the body after each shot
                viewGun.localPosition = viewGunBase + new Vector3(local.x * 1.5f, -local.y * 0.6f, -viewKick * 0.06f * k)
                                        + Random.insideUnitSphere * viewKick * 0.006f * k;
                viewGun.localRotation = Quaternion.Euler(-viewKick * 2.5f, 0f, 0f);
            }
        }

        /// <summary>While our own canopy covers the centre of the screen, draw it
        /// translucent so it does not hide what we aim at. A projected bounds test,
        /// no physics.</summary>
        void CanopyFade(float dt) {
            var can = transform.Find(Chute.CanopyName);
            if (can == null || cam == null) return;

            // The cache is rebuilt when it is empty or its first renderer has been destroyed.
            if (canopyR == null || canopyR.Length == 0 || canopyR[0] == null) {
                canopyR = can.GetComponentsInChildren<Renderer>();
                canopyOrig = new Material[canopyR.Length];
                for (int i = 0; i < canopyR.Length; i++) canopyOrig[i] = canopyR[i].sharedMaterial;
            }

            bool over = false;
            var c = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            foreach (var r in canopyR) {
                if (r == null) continue;
                var b = r.bounds;
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                bool any = false;
                for (int i = 0; i < 8; i++) {
                    var p = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1,
                                                                            (i & 2) == 0 ? -1 : 1,
                                                                            (i & 4) == 0 ? -1 : 1));
                    var s = cam.WorldToScreenPoint(p);
                    // Corners behind the camera are left out of the screen rectangle.
                    if (s.z <= 0f) continue;
                    any = true;
                    x0 = Mathf.Min(x0, s.x); x1 = Mathf.Max(x1, s.x);
                    y0 = Mathf.Min(y0, s.y); y1 = Mathf.Max(y1, s.y);
                }
                if (any && c.x > x0 && c.x < x1 && c.y > y0 && c.y < y1) { over = true; break; }
            }

            // The canopy fades to 22% opacity in about 0.2 s.
            canopyAlpha = Mathf.MoveTowards(canopyAlpha, over ? 0.22f : 1f, dt * 4f);

            if (canopyFade == null) {
                // a transparent material set up in the project's resources
                var tpl = Resources.Load<Material>("CanopyFade");
                // Without the template, the canopy keeps its own materials.
                if (tpl == null) return;
                canopyFade = new Material(tpl);
            }
            // Below 0.99 alpha the fade material is used; otherwise the canopy's own materials are
            // put back.
            bool fade = canopyAlpha < 0.99f;
            for (int i = 0; i < canopyR.Length; i++) {
                // a canopy renderer may already have been destroyed
                if (canopyR[i] != null) canopyR[i].sharedMaterial = fade ? canopyFade : canopyOrig[i];
            }
            var col = canopyFade.color; col.a = canopyAlpha; canopyFade.color = col;
        }

        // -- rendering ------------------------------------------------------------

        void OnGUI() {
            var m = MatchManager.I;
            if (m == null || m.State != MatchState.Playing || dmg == null || dmg.Dead) return;
            if (GameUI.PauseOpen) return;   // the pause menu owns the screen

            if (big == null) {
                big = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Overflow };
                small = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleLeft, fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Overflow };
            }
            // Fonts follow the screen size every frame: at 1080 high, sizes are 37 and 24.
            big.fontSize = Mathf.RoundToInt(Screen.height * 0.034f);
            small.fontSize = Mathf.RoundToInt(Screen.height * 0.022f);
            float w = Screen.width, h = Screen.height;
            var keep = GUI.color;
            var white = Texture2D.whiteTexture;
            float line = small.fontSize * 1.8f, bigLine = big.fontSize * 1.8f;

            if (hurtFlash > 0.01f) {
                for (int i = 0; i < 6; i++) {
                    // There are six nested bands, each 1.8% of the height deeper. The edges are
                    // covered six times, so the red is strongest there.
                    GUI.color = new Color(0.75f, 0f, 0f, hurtFlash * 0.13f);
                    float v = h * 0.018f * (i + 1);
                    GUI.DrawTexture(new Rect(0, 0, w, v), white);
                    GUI.DrawTexture(new Rect(0, h - v, w, v), white);
                    GUI.DrawTexture(new Rect(0, 0, v, h), white);
                    GUI.DrawTexture(new Rect(w - v, 0, v, h), white);
                }
            }

            if (phase != Phase.Ground) {
                string top = phase == Phase.Falling ? "BAILED OUT" : (PadInput.Present
                    ? "PARACHUTE  -  steer with the left stick, pull back to drop faster, aim with the right stick and fire"
                    : "PARACHUTE  -  steer with W A S D, hold S to drop faster, aim and fire with the mouse");
                if (human != null && human.role == PlayerRole.Pilot) {
                    var keys = Controls.KeyNames(PadInput.Present && Gamepad.current != null ? "A: back to your plane"
                                                 : Controls.JoystickOnly ? "Jump button: back to your plane"
                                                 : "SPACE: back to your plane");
                    Shadowed(new Rect(0, h * 0.14f + bigLine, w, line), keys, CentreSmall(), new Color(1f, 0.93f, 0.7f));
                }
                if (phase == Phase.Chute) {
                    // the gun goes where you look, so show where that is
                    float x = w * 0.5f, y = h * 0.5f;
                    float gap = 6f + recoil * 3f;
                    GUI.color = new Color(0f, 0f, 0f, 0.6f);
                    Cross(x, y, gap, 9f, 4f, white);
                    GUI.color = new Color(1f, 0.93f, 0.6f, 0.95f);
                    Cross(x, y, gap, 9f, 2f, white);
                    GUI.color = keep;
                }
                Shadowed(new Rect(0, h * 0.14f, w, bigLine), top, big, new Color(1f, 0.85f, 0.4f));
                // height above the terrain below the pilot
                float alt = transform.position.y - BattleCatalog.TerrainHeight(transform.position.x, transform.position.z);
                Shadowed(new Rect(w * 0.03f, h * 0.8f, w * 0.4f, line),
                         "ALT " + (alt / k).ToString("0") + " m", small, Color.white);
                GUI.color = keep;
                return;
            }

            // -- reticle, or the scope when zoomed in
            float cx = w * 0.5f, cy = h * 0.5f;
            float gap2 = 6f + recoil * 3f, len = 9f;
            if (scopeT > 0.6f) {
                DrawScope(w, h, white);
            } else {
                GUI.color = new Color(0f, 0f, 0f, 0.6f);
                Cross(cx, cy, gap2, len, 4f, white);
                GUI.color = new Color(1f, 0.93f, 0.6f, 0.95f);
                Cross(cx, cy, gap2, len, 2f, white);
            }

            // -- health bar
            float hp = Mathf.Clamp01(dmg.Health / dmg.maxHealth);
            float bw = w * 0.2f, bx = w * 0.03f, by = h * 0.89f;
            GUI.color = new Color(0f, 0f, 0f, 0.55f);
            GUI.DrawTexture(new Rect(bx - 3, by - 3, bw + 6, 20f), white);
            GUI.color = Color.Lerp(new Color(0.85f, 0.15f, 0.1f), new Color(0.45f, 0.8f, 0.3f), hp);
            GUI.DrawTexture(new Rect(bx, by, bw * hp, 14f), white);
            GUI.color = keep;
            Shadowed(new Rect(bx, by - line - 4f, bw * 2f, line),
                     "HEALTH " + Mathf.CeilToInt(hp * MaxHealth) + "%" + (dmg.Immune ? "   (getting clear of the chute)" : ""), small, Color.white);

            // -- ammo and grenades
            float left = Mathf.Max(0f, nextGrenade - Time.time);
            var rec = m.PlayerRec;
            Shadowed(new Rect(w * 0.3f, by - 2f * line, w * 0.45f, line), st.gunName + " ∞      GRENADE " + (left > 0 ? left.ToString("0.0") + " s" : "READY"), small, new Color(1f, 0.9f, 0.6f));
            if (rec != null)
                Shadowed(new Rect(w * 0.3f, by - line * 0.9f, w * 0.45f, line),
                         "KILLS ON FOOT " + rec.groundKills + "   SCORE " + rec.score, small, Color.white);

            // -- where you are
            if (Time.time - landedAt < 5f)
                Shadowed(new Rect(0, h * 0.14f, w, bigLine), atLine ? "AT THE LINE  -  advance on the enemy trench!" : "ON THE GROUND  -  find the enemy!",
                         big, new Color(1f, 0.85f, 0.4f));

            string footKeys = PadInput.Present && Gamepad.current != null
                ? "Left stick move  -  right stick look  -  R trigger fire  -  L trigger grenade  -  A jump  -  L stick sprint"
                : Controls.JoystickOnly
                    ? "Left stick move  -  right stick look  -  fire button fire  -  bomb button grenade  -  change them in Settings > ON FOOT"
                    : "WASD move  -  mouse look  -  LMB fire  -  RMB / G grenade  -  Space jump  -  Shift sprint  -  Tab scores  -  Esc menu";
            var hint = new GUIStyle(small) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.RoundToInt(h * 0.018f) };
            Shadowed(new Rect(0, h - hint.fontSize * 2.2f, w * 0.78f, hint.fontSize * 1.8f),
                     Controls.KeyNames(footKeys), hint, new Color(0.85f, 0.85f, 0.8f));
            GUI.color = keep;
        }

        GUIStyle CentreSmall() {
            if (centreSmall == null) centreSmall = new GUIStyle(small) { alignment = TextAnchor.MiddleCenter };
            // The font size is re-synced because `small` changes with the screen height.
            centreSmall.fontSize = small.fontSize;
            return centreSmall;
        }

        static Texture2D scopeMask;    // clear port, black feathered rim

        /// <summary>The scope view: black outside a round port with a feathered rim,
        /// a thin cross with thick posts, range ticks below centre and a red dot.</summary>
        /// <param name="w">Screen width.</param>
        /// <param name="h">Screen height.</param>
        void DrawScope(float w, float h, Texture white) {
            if (scopeMask == null) {
                scopeMask = new Texture2D(512, 512, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
                var px = new Color32[512 * 512];
                const float rim = 254f;
                for (int row = 0; row < 512; row++) {
                    for (int col = 0; col < 512; col++) {
                        float dist = Mathf.Sqrt((col - 256f) * (col - 256f) + (row - 256f) * (row - 256f));
                        // The mask is clear within 244 px of the centre and fully black from 254
                        // px out, ramping linearly over the 10 px between.
                        byte alpha = (byte)(255f * Mathf.Clamp01((dist - (rim - 10f)) / 10f));
                        px[row * 512 + col] = new Color32(0, 0, 0, alpha);
                    }
                }
                scopeMask.SetPixels32(px);
                scopeMask.Apply();
            }

            var keep = GUI.color;
            // black bands round the port
            float th = h * 0.96f;
            float x = (w - th) * 0.5f, y = (h - th) * 0.5f;
            GUI.color = Color.black;
            GUI.DrawTexture(new Rect(0f, 0f, x + 1f, h), white);
            GUI.DrawTexture(new Rect(x + th - 1f, 0f, w - x - th + 1f, h), white);
            GUI.DrawTexture(new Rect(0f, 0f, w, y + 1f), white);
            GUI.DrawTexture(new Rect(0f, y + th - 1f, w, h - y - th + 1f), white);
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(x, y, th, th), scopeMask);

            float cx = w * 0.5f, cy = h * 0.5f, half = th * 0.5f;
            GUI.color = new Color(0f, 0f, 0f, 0.9f);
            GUI.DrawTexture(new Rect(cx - half, cy - 1f, half * 2f, 2f), white);
            GUI.DrawTexture(new Rect(cx - 1f, cy - half, 2f, half * 2f), white);
            // The thick posts run from the rim to 45% of the way in, on the left, right and
            // bottom.
            GUI.DrawTexture(new Rect(cx - half, cy - 3f, half * 0.55f, 6f), white);    // the posts
            GUI.DrawTexture(new Rect(cx + half * 0.45f, cy - 3f, half * 0.55f, 6f), white);
            GUI.DrawTexture(new Rect(cx - 3f, cy + half * 0.45f, 6f, half * 0.55f), white);
            // range ticks under the centre
            for (int i = 1; i <= 4; i++)
                GUI.DrawTexture(new Rect(cx - 6f, cy + i * half * 0.08f - 1f, 12f, 2f), white);
            GUI.color = new Color(0.85f, 0.1f, 0.05f, 0.95f);
            GUI.DrawTexture(new Rect(cx - 2f, cy - 2f, 4f, 4f), white);
            GUI.color = keep;
        }

        static void Cross(float cx, float cy, float gap, float len, float th, Texture t) {
            GUI.DrawTexture(new Rect(cx - gap - len, cy - th * 0.5f, len, th), t);
            GUI.DrawTexture(new Rect(cx + gap, cy - th * 0.5f, len, th), t);
            GUI.DrawTexture(new Rect(cx - th * 0.5f, cy - gap - len, th, len), t);
            GUI.DrawTexture(new Rect(cx - th * 0.5f, cy + gap, th, len), t);
        }

        static void Shadowed(Rect r, string s, GUIStyle st, Color c) {
            // The colour is put back because the same styles are reused for every label.
            var keep = st.normal.textColor;
            st.normal.textColor = new Color(0, 0, 0, 0.8f);
            GUI.Label(new Rect(r.x + 2f, r.y + 2f, r.width, r.height), s, st);
            st.normal.textColor = c;
            GUI.Label(r, s, st);
            st.normal.textColor = keep;
        }
    }
}
