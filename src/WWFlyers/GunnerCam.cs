/*
 * Drives one Unity camera through three modes each LateUpdate: a chase view behind the local
 * PlayerGun with a LineRenderer arc of its predicted path, a shell-follow view started by the
 * static PlayerGun.Fired event and ended by an impact hold, and a binocular scouting view. Presses
 * are latched in Update and consumed in LateUpdate, which is the only place that changes modes and
 * places the camera. In scouting, a raycast plus a terrain march give the range, PickUnit may
 * replace it with an enemy near the lens axis, and Track keeps a lock and a smoothed velocity that
 * are handed to AimAndFire. OnGUI draws the overlay for the current mode from the fields
 * LateUpdate leaves behind.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace WWFlyers
{
    /// <summary>
    /// Camera for the manned ground cannon.
    ///
    ///   - behind and above the gun, looking down the barrel, with the predicted
    ///     trajectory drawn and the landing range shown;
    ///   - after a shot: follow the shell until it lands, then hold on the
    ///     impact for a few seconds before returning to the gun;
    ///   - binoculars: a free look from above the gun that reads the range to
    ///     whatever is under the crosshair, locks onto units and fires at the
    ///     chosen point, with a range trim.
    /// </summary>
    public class GunnerCam : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Following the shell (and the impact hold).
        // ------------------------------------------------------------------

        private Vector3 shellDir = Vector3.forward;
        /// <summary>
        /// Once the shell object is destroyed, Unity's null check on this transform succeeds, and
        /// LateUpdate takes that as the impact.
        /// </summary>
        private Transform shell;
        /// <summary>
        /// Kept after the shell is gone so the impact hold can centre on the last place it was
        /// seen.
        /// </summary>
        private Vector3 lastShellPos;
        /// <summary>
        /// Refreshed every frame while a gun exists, so the overhead view shown after the gun is
        /// lost still knows where it stood.
        /// </summary>
        private Vector3 lastGunPos;
        /// <summary>
        /// Set by OnFired and cleared by Back or at the end of the impact hold; impacted makes sure
        /// holdUntil is set only once per shot.
        /// </summary>
        private bool following;
        private bool impacted;
        private float holdUntil;
        private const float ImpactHold = 3f;

        // Trajectory preview.
        private LineRenderer arc;
        /// <summary>
        /// Preallocated so no array is built per frame; PredictArc fills it and returns how many
        /// entries are valid.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[160];
        /// <summary>
        /// landing is only meaningful while haveLanding is true; the follow and no-gun branches
        /// clear the flag so OnGUI draws no stale marker or range.
        /// </summary>
        private Vector3 landing;
        private bool haveLanding;

        private GUIStyle big, small, mid;

        /// <summary>
        /// OnDisable unhooks the static event and puts the static PlayerGun state back to unzoomed
        /// and not scouting, so nothing stays in aim mode while this camera is off.
        /// </summary>
        private void OnEnable() { PlayerGun.Fired += OnFired; }
        private void OnDisable()
        {
            PlayerGun.Fired -= OnFired;
            following = false;
            PlayerGun.AimZoom = 1f;
            SetScouting(false, null);
            if (arc != null) arc.enabled = false;
        }

        /// <summary>
        /// Any shot switches to follow mode and ends scouting; shellDir is seeded from the shell's
        /// forward so the chase has a direction before the shell has moved.
        /// </summary>
        private void OnFired(GameObject s)
        {
            shell = s.transform;
            lastShellPos = s.transform.position;
            shellDir = s.transform.forward;
            following = true;
            impacted = false;
            SetScouting(false, null);
        }

        // ------------------------------------------------------------------
        // Scouting.
        // ------------------------------------------------------------------
        private const float BaseFov = 60f;
        /// <summary>
        /// sFov is clamped to this range, so the readout BaseFov / sFov runs from 15x at 4 degrees
        /// down to 2x at 30.
        /// </summary>
        private const float MinFov = 4f;
        private const float MaxFov = 30f;

        private bool scouting;
        private float sYaw, sPitch, sFov = 20f;
        private float scoutRange = -1f;     // -1 = nothing within range
        private float scoutBearing;         // how far the lens is turned off the barrel
        private Camera cam0;
        private Texture2D black;
        private float flash;
        private float trim;

        private float normalFov = BaseFov;  // captured at runtime
        private float aimFov = BaseFov;
        /// <summary>
        /// normalFov is read from the camera once, by LateUpdate or by SetScouting, whichever runs
        /// first.
        /// </summary>
        private bool fovInit;

        /// <summary>
        /// Written by RangeTo and overridden by PickUnit each scouting frame, then read by Track in
        /// the same frame.
        /// </summary>
        private Damageable scoutHitD;
        private Damageable trackD;
        /// <summary>
        /// Position of the tracked unit on the previous frame and its smoothed velocity, which is
        /// passed to AimAndFire as lead.
        /// </summary>
        private Vector3 trackLast, trackVel;
        /// <summary>
        /// Last time the tracked unit was seen under the lens; Track keeps the lock for 0.6 s after
        /// this.
        /// </summary>
        private float trackLostAt;

        // Presses are latched in Update so they cannot be missed before LateUpdate reads them.
        private bool backLatch, toggleLatch;

        /// <summary>
        /// Nothing is latched while UI blocks input, so presses made in a menu do not act once it
        /// closes.
        /// </summary>
        private void Update()
        {
            if (GameUI.UiBlocking) return;
            if (Controls.Pressed(Act.Back)) backLatch = true;
            if (Controls.Pressed(Act.Binoculars)) toggleLatch = true;
            if (Controls.Pressed(Act.BinoRaise)) raiseLatch = true;
        }

        /// <summary>
        /// Latch for BinoRaise, which can only enter scouting, never leave it.
        /// </summary>
        private bool raiseLatch;

        private void LateUpdate()
        {
            PlayerGun gun = PlayerGun.Local;
            float dt = Time.unscaledDeltaTime;
            if (gun != null) lastGunPos = gun.transform.position;

            var mouse = Mouse.current;
            // Back also cancels the shell follow, so the block below immediately returns to the
            // gun.
            bool backPressed = !GameUI.UiBlocking && (backLatch || Controls.Pressed(Act.Back));
            backLatch = false;
            if (backPressed) following = false;
            bool togglePressed = !GameUI.UiBlocking
                && (toggleLatch || Controls.Pressed(Act.Binoculars)); toggleLatch = false;
            bool raisePressed = !GameUI.UiBlocking
                && (raiseLatch || Controls.Pressed(Act.BinoRaise)); raiseLatch = false;

            // Priority order: with no gun or while following, scouting is forced off; otherwise
            // toggle flips it, raise only enters and back only leaves.
            if (gun == null || following) SetScouting(false, null);
            else if (togglePressed) SetScouting(!scouting, gun);
            else if (raisePressed && !scouting) SetScouting(true, gun);
            else if (backPressed && scouting) SetScouting(false, gun);

            if (scouting && gun != null)
            {
                if (!GameUI.UiBlocking)
                {
                    // Look speed scales with the field of view: at the starting 20 degrees sens is
                    // 1, at 4 degrees it is 0.2, so zoomed in the view moves the same on screen
                    // per input.
                    float sens = sFov / 20f;
                    if (mouse != null && Cursor.lockState == CursorLockMode.Locked)
                    {
                        Vector2 md = mouse.delta.ReadValue();
                        sYaw += md.x * 0.04f * sens;
                        sPitch = Mathf.Clamp(sPitch + md.y * 0.04f * sens, -25f, 45f);
                    }
                    float fine = Controls.Held(Act.FineAim) ? 0.3f : 1f;
                    // Trim moves 25 m per press, or 5 m with FineAim held, and is clamped to plus
                    // or minus 400 m.
                    float trimStep = Controls.Held(Act.FineAim) ? 5f : 25f;
                    if (Controls.Pressed(Act.TrimShorter)) trim = Mathf.Max(-400f, trim - trimStep);
                    if (Controls.Pressed(Act.TrimLonger)) trim = Mathf.Min(400f, trim + trimStep);
                    if (Controls.Pressed(Act.TrimReset)) trim = 0f;
                    sYaw += Controls.Axis(Act.GunLeft, Act.GunRight) * 14f * sens * fine * dt;
                    sPitch = Mathf.Clamp(sPitch + Controls.Axis(Act.GunDown, Act.GunUp) * 10f * sens * fine * dt, -25f, 45f);
                    if (PadInput.Present)
                    {
                        Vector2 stick = PadInput.Stick();
                        sYaw += stick.x * 22f * sens * dt;
                        sPitch = Mathf.Clamp(sPitch + stick.y * 15f * sens * dt, -25f, 45f);
                    }
                    // Positive zoom narrows the view; because sFov is multiplied by (1 - zoom), a
                    // zoom of 0.5 takes 20 degrees to 10, and negative values widen it.
                    float zoom = (mouse != null ? mouse.scroll.ReadValue().y * 0.004f : 0f)
                               + Controls.Axis(Act.ZoomOut, Act.ZoomIn) * dt * 0.8f
                               + (PadInput.Present ? PadInput.Dpad().y * dt * 0.8f : 0f);
                    sFov = Mathf.Clamp(sFov * (1f - zoom), MinFov, MaxFov);
                }

                // The lens sits 6 m above the gun's origin.
                Vector3 eye = gun.transform.position + Vector3.up * 6f;
                Quaternion look = Quaternion.Euler(-sPitch, sYaw, 0f);
                // 1 - exp(-k dt) smooths independently of frame rate; with k 14 at 60 fps about 21
                // percent of the remaining gap is closed each frame.
                transform.position = Vector3.Lerp(transform.position, eye, 1f - Mathf.Exp(-14f * dt));
                transform.rotation = Quaternion.Slerp(transform.rotation, look, 1f - Mathf.Exp(-9f * dt));
                if (cam0 != null)
                    cam0.fieldOfView = Mathf.Lerp(cam0.fieldOfView, sFov, 1f - Mathf.Exp(-12f * dt));

                // RangeTo gives the range along the lens and its hit point; a unit picked near the
                // axis replaces both with its own position.
                scoutRange = RangeTo(transform.position, transform.forward, out Vector3 target);
                Damageable unit = PickUnit(transform.position, transform.forward, sFov, gun);
                if (unit != null)
                {
                    scoutHitD = unit;
                    target = unit.transform.position;
                    scoutRange = Vector3.Distance(transform.position, target);
                }
                // Signed degrees from the barrel's yaw to the lens yaw, left at 0 when nothing is
                // in range.
                scoutBearing = scoutRange > 0f ? Mathf.DeltaAngle(gun.Yaw, transform.eulerAngles.y) : 0f;
                // Track must run after scoutHitD has been set for this frame.
                Track(dt);
                // The readout and firing use distance from the gun rather than from the lens 6 m
                // above it.
                if (scoutRange > 0f) scoutRange = Vector3.Distance(gun.transform.position, target);

                // Fires only with a valid range; a live lock aims at the unit's current position
                // with its lead velocity and a plane flag, otherwise at the bare point with zero
                // lead, and a false return from AimAndFire shows the reload message for 1.5 s.
                if (!GameUI.UiBlocking && Controls.Pressed(Act.CannonFire) && scoutRange > 0f)
                {
                    bool locked = trackD != null && !trackD.Dead;
                    if (!gun.AimAndFire(locked ? trackD.transform.position : target, trim,
                            locked ? trackVel : Vector3.zero, locked && trackD.kind == TargetKind.Plane))
                        flash = Time.unscaledTime + 1.5f;
                }
                // Returning here skips the aim zoom and chase camera, so the field of view keeps
                // easing toward sFov.
                return;
            }
            if (cam0 == null) cam0 = GetComponent<Camera>();
            // Captures the camera's own field of view once as the unzoomed value.
            if (cam0 != null && !fovInit) { normalFov = cam0.fieldOfView; aimFov = normalFov; fovInit = true; }

            // Zooming the aim view while at the gun.
            bool atGun = gun != null && !following;
            if (atGun && !GameUI.UiBlocking)
            {
                float step = (mouse != null ? mouse.scroll.ReadValue().y * 0.004f : 0f)
                           + Controls.Axis(Act.ZoomOut, Act.ZoomIn) * dt * 1.2f;
                // The tiny threshold ignores idle input; aimFov stays between 5 degrees and
                // normalFov, so the aim view can only zoom in.
                if (Mathf.Abs(step) > 0.0001f) aimFov = Mathf.Clamp(aimFov * (1f - step), 5f, normalFov);
            }
            // Published as a ratio, so an aimFov of 30 against a normal 60 gives 0.5, and 1
            // whenever the camera is not at the gun.
            PlayerGun.AimZoom = atGun ? aimFov / normalFov : 1f;
            if (cam0 != null)
                cam0.fieldOfView = Mathf.Lerp(cam0.fieldOfView, atGun ? aimFov : normalFov,
                    1f - Mathf.Exp(-12f * dt));

            if (following)
            {
                if (shell != null)
                {
                    // Direction is taken from actual motion and smoothed; frames where the shell
                    // barely moved are skipped so a near-zero vector is never normalised.
                    Vector3 step = shell.position - lastShellPos;
                    if (step.sqrMagnitude > 0.0001f)
                        shellDir = Vector3.Slerp(shellDir, step.normalized, 1f - Mathf.Exp(-6f * dt));
                    lastShellPos = shell.position;

                    // Shell cam behind & below looking over the shell at the target.
                    Vector3 camPos = lastShellPos - shellDir * 16f + Vector3.up * 5f;
                    // Chases 16 m behind and 5 m above the shell while looking at a point 10 m
                    // ahead of it.
                    transform.position = Vector3.Lerp(transform.position, camPos, 1f - Mathf.Exp(-10f * dt));
                    AimAt(lastShellPos + shellDir * 10f, 12f, dt);
                }
                else
                {
                    // Shell gone: hold a wide, high view of the impact site for a few seconds.
                    if (!impacted) { impacted = true; holdUntil = Time.unscaledTime + ImpactHold; }
                    // Keeps the camera's current horizontal bearing to the impact; if it is within
                    // 1 m horizontally of the spot, it backs off against the shell's direction
                    // instead.
                    Vector3 off = transform.position - lastShellPos; off.y = 0f;
                    if (off.sqrMagnitude < 1f) off = -shellDir;
                    // Slow swing out to 55 m away and 28 m up, looking 3 m above the impact point.
                    Vector3 camPos = lastShellPos + off.normalized * 55f + Vector3.up * 28f;
                    transform.position = Vector3.Lerp(transform.position, camPos, 1f - Mathf.Exp(-1.5f * dt));
                    AimAt(lastShellPos + Vector3.up * 3f, 8f, dt);
                    // Clearing following here returns the camera to the gun on the next frame.
                    if (Time.unscaledTime >= holdUntil) following = false;
                }
                // The arc and landing readout are hidden while following.
                if (arc != null) arc.enabled = false;
                haveLanding = false;
                return;
            }

            // With no gun the camera drifts to 40 m above its last position, offset 10 m along -z
            // for the Allies player team and +z otherwise.
            if (gun == null)
            {
                // No gun: overhead view of where it stood.
                Vector3 camPos = lastGunPos + Vector3.up * 40f + Vector3.back * 10f * (MatchManager.I != null && MatchManager.I.PlayerTeam == Team.Allies ? 1f : -1f);
                transform.position = Vector3.Lerp(transform.position, camPos, 1f - Mathf.Exp(-0.8f * dt));
                AimAt(lastGunPos, 4f, dt);
                if (arc != null) arc.enabled = false;
                haveLanding = false;
                return;
            }

            // Behind & above the gun, looking down the barrel.
            Vector3 fwd = Quaternion.Euler(0f, gun.Yaw, 0f) * Vector3.forward;
            // Height rises with elevation: 7 + 0.06 per degree, so 45 degrees gives 9.7 m, set 17
            // m back along the gun's yaw.
            Vector3 camWant = gun.transform.position + Vector3.up * (7f + gun.Pitch * 0.06f) - fwd * 17f;
            transform.position = Vector3.Lerp(transform.position, camWant, 1f - Mathf.Exp(-12f * dt));
            // Looks at a point 90 m out along the barrel from the muzzle.
            AimAt(gun.Muzzle + gun.Dir * 90f, 14f, dt);

            DrawArc(gun);
        }

        /// <summary>
        /// Skips when the point is within 0.1 m, where LookRotation would get a near-zero vector.
        /// </summary>
        private void AimAt(Vector3 point, float rate, float dt)
        {
            Vector3 to = point - transform.position;
            if (to.sqrMagnitude < 0.01f) return;
            transform.rotation = Quaternion.Slerp(transform.rotation,
                Quaternion.LookRotation(to, Vector3.up), 1f - Mathf.Exp(-rate * dt));
        }

        private void DrawArc(PlayerGun gun)
        {
            // The arc object is built on first use; its material is set only if the
            // Sprites/Default shader is found.
            if (arc == null)
            {
                var o = new GameObject("AimArc");
                arc = o.AddComponent<LineRenderer>();
                var sh = Shader.Find("Sprites/Default");
                if (sh != null) arc.material = new Material(sh);
                arc.startWidth = arc.endWidth = 0.7f;
                arc.numCapVertices = 2;
                arc.startColor = new Color(1f, 0.85f, 0.3f, 0.9f);
                arc.endColor = new Color(1f, 0.85f, 0.3f, 0.2f);
                arc.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // Only the first n entries of pts are sent to the line, so a shorter prediction leaves
            // no old points drawn.
            int n = gun.PredictArc(pts, out landing);
            haveLanding = true;
            arc.enabled = true;
            arc.positionCount = n;
            for (int i = 0; i < n; i++) arc.SetPosition(i, pts[i]);
        }

        private void SetScouting(bool on, PlayerGun gun)
        {
            // Does nothing when the state is unchanged, so the per-frame calls from LateUpdate
            // neither cost work nor reset the lens.
            if (on == scouting) return;
            // Also mirrored into the static PlayerGun.Scouting flag.
            scouting = PlayerGun.Scouting = on;
            if (cam0 == null) cam0 = GetComponent<Camera>();
            if (on)
            {
                if (cam0 != null && !fovInit)
                {
                    normalFov = cam0.fieldOfView;
                    fovInit = true;
                    aimFov = normalFov;
                }
                // Each entry starts the lens along the barrel's yaw, level, at 20 degrees, with no
                // range and no trim.
                sYaw = gun != null ? gun.Yaw : transform.eulerAngles.y;
                sPitch = 0f;
                sFov = 20f;
                scoutRange = -1f;
                trim = 0f;
                if (arc != null) arc.enabled = false;
            }
            else if (cam0 != null)
            {
                // Leaving snaps straight back to the normal view instead of easing.
                cam0.fieldOfView = normalFov;
            }
        }

        /// <summary>
        /// Casts a ray up to 3000 m against all layers, ignoring triggers, then samples the
        /// heightfield every 5 m up to that distance; the first sample at or below ground wins and
        /// drops any unit hit. If the ray hits at 812 m but the sample at 650 m is under the
        /// terrain, the range is 650 m, up to 5 m past the true crossing. Returns -1 when nothing
        /// lies within 3000 m.
        /// </summary>
        private float RangeTo(Vector3 o, Vector3 d, out Vector3 hit)
        {
            float dist = 3000f;

            // Any solid in the way.
            scoutHitD = null;
            if (Physics.Raycast(o, d, out var hit2, 3000f, ~0, QueryTriggerInteraction.Ignore))
            {
                dist = hit2.distance;
                scoutHitD = hit2.collider.GetComponentInParent<Damageable>();
            }

            // The heightfield, marching.
            for (float t = 5f; t < dist; t += 5f)
            {
                Vector3 q = o + d * t;
                if (q.y <= BattleCatalog.TerrainHeight(q.x, q.z)) { dist = t; scoutHitD = null; break; }
            }

            hit = o + d * dist;
            return dist >= 3000f ? -1f : dist;
        }

        /// <summary>
        /// The enemy unit the lens is centred on: the one with the smallest miss
        /// distance from the lens axis relative to its range, or null.
        /// </summary>
        private Damageable PickUnit(Vector3 origin, Vector3 dir, float fov,
                                    PlayerGun gun)
        {
            // The gun's own team, or None if it has no Damageable, is skipped as a target.
            Damageable mine = gun.GetComponent<Damageable>();
            Team tm = mine != null ? mine.team : Team.None;
            // Angular tolerance tied to zoom: 5 percent of the field of view in degrees, clamped
            // to 0.12..1, as a tangent; at 20 degrees that is tan(1 degree), about 0.0175.
            float floor = Mathf.Tan(Mathf.Clamp(fov * 0.05f, 0.12f, 1f) * Mathf.Deg2Rad);
            Damageable pick = null;
            // Starting best at 1 means a unit counts only if its miss distance is below along *
            // floor + 2.5; at 20 degrees and 1000 m out that is about 20 m.
            float best = 1f;
            var list = Damageable.All;
            for (int i = 0; i < list.Count; i++)
            {
                var d = list[i];
                if (d == null || d.Dead || d.Immune || d.team == tm || d.team == Team.Neutral) continue;
                if (d.kind != TargetKind.Soldier && d.kind != TargetKind.Tank && d.kind != TargetKind.Gun
                    && d.kind != TargetKind.Plane) continue;
                // Ground units are measured 1.6 m above their origin, planes at their origin.
                Vector3 to = d.transform.position + (d.kind == TargetKind.Plane ? Vector3.zero
                                                   : Vector3.up * 1.6f) - origin;
                float along = Vector3.Dot(to, dir);
                // Only units between 20 m and 3200 m in front of the lens count.
                if (along < 20f || along > 3200f) continue;
                float cross = (to - dir * along).magnitude;
                float score = cross / (along * floor + 2.5f);
                if (score < best) { best = score; pick = d; }
            }
            return pick;
        }

        private void Track(float dt)
        {
            Damageable h = scoutHitD;

            // A plane with a PlaneController gives its velocity directly, with no differencing.
            if (h != null && !h.Dead && h.kind == TargetKind.Plane)
            {
                var pc = h.GetComponent<PlaneController>();
                if (pc != null)
                {
                    trackD = h;
                    trackVel = pc.Velocity;
                    trackLast = h.transform.position;
                    trackLostAt = Time.unscaledTime;
                    return;
                }
            }

            if (h != null && !h.Dead
                && (h.kind == TargetKind.Soldier || h.kind == TargetKind.Tank
                    || h.kind == TargetKind.Gun || h.kind == TargetKind.Plane))
            {
                // Same unit as last frame: velocity by finite difference, flattened for ground
                // units, jumps above 140 m/s for planes or 20 m/s otherwise discarded, then
                // smoothed at rate 8.
                if (h == trackD && dt > 0f)
                {
                    Vector3 step = (h.transform.position - trackLast) / dt;
                    if (h.kind != TargetKind.Plane) step.y = 0f;
                    // An implausible jump is a glitch, not a velocity.
                    if (step.magnitude > (h.kind == TargetKind.Plane ? 140f : 20f)) step = Vector3.zero;
                    trackVel = Vector3.Lerp(trackVel, step, 1f - Mathf.Exp(-8f * dt));
                }
                else
                {
                    // A newly seen unit starts with no lead.
                    trackD = h;
                    trackVel = Vector3.zero;
                }
                trackLast = h.transform.position;
                trackLostAt = Time.unscaledTime;
                return;
            }

            // With nothing under the lens the lock is kept 0.6 s, or dropped at once if the unit
            // is dead.
            const float holdSec = 0.6f;
            if (trackD != null && (trackD.Dead || Time.unscaledTime - trackLostAt > holdSec))
            { trackD = null; trackVel = Vector3.zero; }
        }

        // ------------------------------------------------------------------
        // GUI: mask, arrows, readout
        // ------------------------------------------------------------------

        private void DrawBinoculars(float w, float h, PlayerGun gun)
        {
            // Built once; every mask and plate is this 1x1 texture tinted through GUI.color.
            if (black == null)
            {
                black = new Texture2D(1, 1); black.SetPixel(0, 0, Color.black); black.Apply();
            }

            // --- view mask: everything outside the two circles is black ------
            float outer = h * 0.46f;
            // The view is two circles of radius outer centred inset either side of the middle;
            // inset is capped at 0.9 * outer or 22 percent of the width so they overlap.
            float inset = Mathf.Min(outer * 0.9f, w * 0.22f);
            Color old = GUI.color;
            GUI.color = new Color(0, 0, 0, 1f);
            // The mask is painted in 6 px rows; half is the circles' half-chord at the row's
            // centre, and rows outside the circles are fully black.
            for (float y = 0; y < h; y += 6f)
            {
                float d = Mathf.Abs(y + 3f - h * 0.5f);
                float half = d < outer ? Mathf.Sqrt(outer * outer - d * d) : -1f;
                if (half < 0f) { GUI.DrawTexture(new Rect(0, y, w, 6), black); continue; }
                float L = w * 0.5f - inset - half, R = w * 0.5f - inset + half;
                float L2 = w * 0.5f + inset - half, R2 = w * 0.5f + inset + half;
                // When the two chords do not meet, the gap between them is blacked too; otherwise
                // only the areas outside both circles are.
                if (R < L2)
                {
                    GUI.DrawTexture(new Rect(0, y, Mathf.Max(L, 0f), 6), black);
                    GUI.DrawTexture(new Rect(R, y, L2 - R, 6), black);
                    GUI.DrawTexture(new Rect(R2, y, w - R2, 6), black);
                }
                else
                {
                    GUI.DrawTexture(new Rect(0, y, Mathf.Max(L, 0f), 6), black);
                    GUI.DrawTexture(new Rect(R2, y, w - R2, 6), black);
                }
            }
            GUI.color = new Color(0.05f, 0.05f, 0.05f, 0.9f);
            float cx = w * 0.5f, cy = h * 0.5f;
            GUI.DrawTexture(new Rect(cx - outer * 0.9f, cy - 1, outer * 1.8f, 2), black);
            GUI.DrawTexture(new Rect(cx - 1, cy - outer * 0.9f, 2, outer * 1.8f), black);
            // Graticule marks
            for (int i = -8; i <= 8; i++)
            {
                if (i == 0) continue;
                // Ticks every tenth of the radius along both axes, every fourth one twice as long.
                float dx = i % 4 == 0 ? 14f : 7f;
                float shift = i * outer * 0.1f;
                GUI.DrawTexture(new Rect(cx + shift - 1, cy - dx, 2, dx * 2), black);
                GUI.DrawTexture(new Rect(cx - dx, cy + shift - 1, dx * 2, 2), black);
            }

            // --- readout plate ----------------------------------------------
            GUI.color = old;
            // Shows --- when RangeTo or PickUnit found nothing.
            string range = scoutRange > 0f ? (Mathf.RoundToInt(scoutRange)) + " m" : "---";
            string brg = scoutRange > 0f ? ("   BEARING " + scoutBearing.ToString("+0;-0;0") + "° from barrel") : "";
            GUI.color = new Color(0, 0, 0, 0.7f);
            GUI.DrawTexture(new Rect(cx - 330, h - 128, 660, 82), black);
            GUI.color = old;
            big.richText = false;
            GUI.Label(new Rect(cx - 330, h - 126, 660, 46), "RANGE  " + range, big);
            // Zoom is shown relative to BaseFov, so an sFov of 20 reads 3.0x.
            GUI.Label(new Rect(cx - 330, h - 82, 660, 32),
                "ZOOM " + (BaseFov / sFov).ToString("0.0") + "x" + brg
                + "     elevation " + gun.Pitch.ToString("0") + "°"
                + (trim != 0f ? ("     TRIM " + trim.ToString("+0;-0") + " m") : "")
                + (trackD != null ? ("     LOCKED " + trackD.kind.ToString().ToUpper()) : "")
                + (trackD != null && trackVel.magnitude > 1f ? ("     LEAD " + trackVel.magnitude.ToString("0") + " m/s") : ""),
                mid);
            if (Time.unscaledTime < flash)
                GUI.Label(new Rect(0, h * 0.2f, w, 40), "RELOADING - barrel laid on target", mid);
            GUI.Label(new Rect(0, 14, w, 34), "BINOCULARS   -   mouse look   -   scroll / W,S zoom   -   [CLICK] fire at the range   -   [Q / E] trim shot, [R] reset   -   [V / RMB] back",
                mid);
        }

        private void OnGUI()
        {
            MatchManager m = MatchManager.I;
            PlayerGun g = PlayerGun.Local;
            // The overlay is drawn only while a match is Playing or Ended.
            if (m == null || (m.State != MatchState.Playing && m.State != MatchState.Ended)) return;

            // Styles are built lazily inside OnGUI because GUI.skin is only usable there.
            if (big == null)
            {
                big = new GUIStyle(GUI.skin.label) { fontSize = 34, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
                small = new GUIStyle(GUI.skin.label) { fontSize = 18, fontStyle = FontStyle.Bold };
                mid = new GUIStyle(small) { fontSize = 22, alignment = TextAnchor.MiddleCenter };
                big.normal.textColor = small.normal.textColor = mid.normal.textColor = new Color(0.96f, 0.92f, 0.78f);
            }

            // GUI is laid out on a 1080-high virtual screen; at 2560x1440, sc is 1.33 and w
            // becomes 1920.
            float sc = Screen.height / 1080f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(sc, sc, 1f));
            float w = Screen.width / sc, h = Screen.height / sc;

            if (g == null)
            {
                string msg = "CANNON DESTROYED";
                // Rich text is turned on here for the size tag; DrawBinoculars turns it back off.
                if (m.RespawnIn > 0f) msg += "\n<size=22>Respawning in " + Mathf.CeilToInt(m.RespawnIn) + "</size>";
                big.richText = true;
                GUI.Label(new Rect(0, h * 0.3f, w, 120), msg, big);
                return;
            }
            if (following)
            {
                GUI.Label(new Rect(0, h - 80, w, 40), "SHELL CAM   -   [RMB / C / B] back to cannon", mid);
                return;
            }
            if (scouting) { DrawBinoculars(w, h, g); return; }

            // Landing marker.
            Camera mainCam = Camera.main;
            if (haveLanding && mainCam != null)
            {
                // Only points in front of the camera (z > 0) are drawn; y is flipped for GUI's
                // top-left origin and divided by sc into virtual units.
                Vector3 sp = mainCam.WorldToScreenPoint(landing);
                if (sp.z > 0)
                    GUI.Label(new Rect(sp.x / sc - 60, (Screen.height - sp.y) / sc - 14, 120, 28),
                        "[ + ]  " + Mathf.RoundToInt(Vector3.Distance(g.transform.position, landing)) + " m", small);
            }

            // Seconds left are (1 - fraction) * reloadTime rounded up, so 0.25 done of an 8 s
            // reload shows 6s.
            string loadState = g.Loaded ? "LOADED" : "RELOADING " + Mathf.CeilToInt((1f - g.ReloadFraction) * g.reloadTime) + "s";
            Rect panel = new Rect(30, h - 200, 520, 170);
            GUI.Box(panel, GUIContent.none);

            GUI.Label(new Rect(panel.x + 14, panel.y + 8, 420, 28),
                "TRAVERSE  " + g.Traverse.ToString("+0.0;-0.0;0.0") + "°     ELEVATION  " + g.Pitch.ToString("0.0") + "°", small);
            string range = haveLanding ? Mathf.RoundToInt(Vector3.Distance(g.transform.position, landing)) + " m" : "-";
            GUI.Label(new Rect(panel.x + 14, panel.y + 36, 420, 28), "RANGE  " + range + "     " + loadState, small);
            GUI.Label(new Rect(panel.x + 14, panel.y + 64, 420, 74),
                "Aim: mouse / WASD / arrows / stick (Shift = fine)\nFire: click / Space / RT\n"
                + "Zoom: scroll / Z X     Binoculars: V / Y / L-stick click"
                + (PadInput.Present ? ("\nPad last pressed: "
                    + (PadInput.LastPressed.Length > 0 ? PadInput.LastPressed : "(nothing yet)")) : ""),
                small);
        }
    }
}
