using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace WWFlyers
{
    /// <summary>Free camera for spectators. Left-drag orbits, scroll zooms,
    /// WASD flies, space/ctrl moves up and down, F follows a plane.</summary>
    public class SpectatorCam : MonoBehaviour
    {
        public Damageable Following { get; private set; }
        const float DeathLinger = 3.5f;   // seconds to hold on the spot where the watched plane died

        int cycle;              // sorted position in the planes list, not the global iteration order
        /// <summary>
        /// True while a body is followed or its loss is lingering; it reads last frame's value, so
        /// a loss is noticed the frame after it happens.
        /// </summary>
        bool hadFollow;
        Vector3 lastPos;        // last seen position of the watched plane, for the linger
        /// <summary>
        /// Negative means no linger is running. Otherwise it holds the unscaled time when the loss
        /// was first seen.
        /// </summary>
        float lostAt = -1f;
        readonly List<Damageable> planes = new List<Damageable>();

        public float rotateSpeed = 0.25f;
        public float zoomSpeed = 0.12f;
        public float flySpeed = 140f;
        public float minDist = 1.5f, maxDist = 1400f;

        float yaw = 20f, pitch = 28f, dist = 260f;
        Vector3 focus = new Vector3(0, 60, 0);

        void OnEnable()
        {
            // Clears any half-finished linger, so a re-enabled camera starts free instead of
            // holding on an old death spot.
            Following = null; hadFollow = false; lostAt = -1f;
            focus = new Vector3(0, 60, 0);
            yaw = transform.eulerAngles.y;
            pitch = 28f;
            dist = 320f;
            // The cursor is released so the user can click another plane.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>Rebuild the list of watchable bodies, sorted by network id.</summary>
        public void Refresh()
        {
            planes.Clear();
            bool escort = MatchRules.Mode == GameMode.Escort;
            foreach (var d in Damageable.All)
            {
                if (d == null || d.Dead) continue;
                if (d.kind != TargetKind.Plane)
                {
                    // Ground guns and infantry count only when a player mans them.
                    if ((d.kind == TargetKind.Soldier || d.kind == TargetKind.Gun)
                        && IsPlayer(d))
                        planes.Add(d);
                    continue;
                }
                // Escort: only Allied non-bomber planes may be watched. Empty
                // decoy planes are never watched.
                if ((escort && (d.team != Team.Allies || IsBomber(d)))
                    || d.GetComponent<EmptyPlane>() != null) continue;
                planes.Add(d);
            }
            // Ordering by network id keeps the list in the same order across rebuilds, so stepping
            // with Cycle stays consistent between presses.
            planes.Sort((a, b) => a.netId.CompareTo(b.netId));
        }

        static bool IsPlayer(Damageable d)
        {
            var o = d.GetComponent<Owner>();
            // Either a live owner record with a positive id or a positive record id on the body
            // counts as player-controlled.
            return (o != null && o.rec != null && o.rec.id > 0) || d.recId > 0;
        }

        /// <summary>The bomber flight rig, or an ownerless plane with no pilot record.</summary>
        static bool IsBomber(Damageable d)
            => d.GetComponent<BomberFlight>() != null
               || (d.GetComponent<Owner>() == null && d.recId == 0);

        /// <summary>Follow the living Allied bomber furthest along z.</summary>
        public void FollowBomber()
        {
            Damageable best = null;
            foreach (var d in Damageable.All)
            {
                if (d == null || d.Dead || d.kind != TargetKind.Plane
                    || d.team != Team.Allies || !IsBomber(d)) continue;
                if (best == null || d.transform.position.z > best.transform.position.z) best = d;
            }
            if (best != null) Follow(best);
        }

        public void Follow(Damageable d)
        {
            Following = d;
            // A plane is framed from 6 to 90 units and a ground body from 6 to 26. For example, a
            // free-camera distance of 320 becomes 90 when following a plane.
            if (d != null)
                dist = d.kind == TargetKind.Plane ? Mathf.Clamp(dist, 6f, 90f)
                                                  : Mathf.Clamp(dist, 6f, 26f);
        }

        public void Unfollow()
        {
            // Clearing this first stops LateUpdate from treating a deliberate unfollow as a death
            // and starting the linger.
            hadFollow = false;
            if (Following != null)
            {
                // The free camera continues from the body's current spot instead of jumping back
                // to an old focus.
                focus = Following.transform.position;
                Following = null;
                dist = Mathf.Max(dist, 80f);
            }
        }

        public void Cycle(int step)
        {
            Refresh();
            if (planes.Count == 0) return;
            // Step from the WATCHED plane's place, wherever it sits in this frame's
            // order, so repeated presses move through the sorted list.
            int cur = Following != null && planes.Contains(Following) ? planes.IndexOf(Following) : cycle;
            // C# % can return a negative result, so the count is added before taking it again.
            // With 5 bodies, slot 0 and step -1 give 4.
            int i = ((cur + step) % planes.Count + planes.Count) % planes.Count;
            cycle = i;
            Follow(planes[i]);
        }

        /// <summary>The scoreboard row for a plane — the direct reference first, then
        /// a match by record id, then by display name.</summary>
        public static PilotRecord RecordOf(Damageable d)
        {
            if (d == null) return null;
            var o = d.GetComponent<Owner>();
            if (o != null && o.rec != null) return o.rec;
            var mm = MatchManager.I;
            if (mm != null && d.recId != 0)
                foreach (var r in mm.Records)
                    if (r.id == d.recId) return r;
            if (mm != null && d.displayName.Length > 0)
                foreach (var r in mm.Records)
                    if (r.name == d.displayName) return r;
            return null;
        }

        /// <summary>F / binoculars: follow the best-scoring watchable body, or step
        /// to the next one when already following.</summary>
        public void FollowKey()
        {
            if (Following != null) { Cycle(1); return; }
            Refresh();
            Damageable best = null;
            // Starting at int.MinValue lets the first body win even with a negative score. Strict
            // > keeps the lowest net id on ties.
            int bestScore = int.MinValue;
            foreach (var d in planes)
            {
                var rec = RecordOf(d);
                int score = rec != null ? rec.score : 0;
                if (score > bestScore) { bestScore = score; best = d; }
            }
            // Caching the slot makes the next F press step on from this body.
            if (best != null) { cycle = planes.IndexOf(best); Follow(best); }
        }

        /// <summary>After the linger: step to the plane at the cached slot, or hang at
        /// the last seen position when nothing is left to watch.</summary>
        void AdvanceFromLost()
        {
            Refresh();
            if (planes.Count == 0)
            { focus = lastPos; Following = null; dist = Mathf.Max(dist, 80f); return; }
            // Normalised: the list may have shrunk since the slot was cached.
            int i = (cycle % planes.Count + planes.Count) % planes.Count;
            cycle = i;
            Follow(planes[i]);
        }

        void Zoom(float amount)
        {
            // The zoom is multiplicative: an amount of 0.12 takes 260 to 228.8. A negative amount
            // widens the view.
            dist = Mathf.Clamp(dist * (1f - amount), minDist, maxDist);
            // All the way in on the ground means eye level.
            if (amount > 0f && Following == null && dist < 28f)
                focus.y = Mathf.Lerp(focus.y,
                    BattleCatalog.TerrainHeight(focus.x, focus.z) + 2f, Mathf.Clamp01(amount));
        }

        void LateUpdate()
        {
            var kb = Keyboard.current;
            var mouse = Mouse.current;
            var gp = Gamepad.current;

            // The watched plane died: keep the spot on screen for a while before
            // moving on.
            if (hadFollow && (Following == null || Following.Dead))
            {
                // On the first lost frame, the time is recorded and the view pulls back to at
                // least 30 units.
                if (lostAt < 0f) { lostAt = Time.unscaledTime; dist = Mathf.Max(dist, 30f); }
                if (Time.unscaledTime - lostAt >= DeathLinger)
                { lostAt = -1f; AdvanceFromLost(); }
            }
            else lostAt = -1f;
            // Stays true during the linger even with nothing followed, so the timer keeps running
            // on later frames.
            hadFollow = Following != null || lostAt >= 0f;
            // Updated only while the body lives, so the linger stays anchored where it died.
            if (Following != null && !Following.Dead) lastPos = Following.transform.position;

            // Unscaled, so the camera keeps moving when the round freezes time.
            float dt = Time.unscaledDeltaTime;

            // The HUD menu owns the cursor — a click or WASD on its buttons must not
            // spin/fly the freelook underneath.
            bool ui = GameUI.UiBlocking;
            // Yaw only, so WASD flies level whatever the pitch.
            Quaternion rot = Quaternion.Euler(0, yaw, 0);
            Vector3 fly = Vector3.zero;
            float boost = 1f;
            if (!ui)
            {
                if (kb != null || mouse != null || PadInput.Present)
                {
                    if (mouse != null)
                    {
                        // Left-drag orbits — but not while the pointer is over the HUD.
                        // Scroll zooms from anywhere.
                        if (mouse.leftButton.isPressed && !GameUI.PointerOverUI)
                        {
                            var mDelta = mouse.delta.ReadValue();
                            yaw += mDelta.x * rotateSpeed;
                            // Pitch stays between 4 and 88 degrees: above the horizon and short of
                            // looking straight down.
                            pitch = Mathf.Clamp(pitch - mDelta.y * rotateSpeed, 4f, 88f);
                        }
                        float scroll = mouse.scroll.ReadValue().y;
                        // Only the sign is used, so each scrolling frame zooms one fixed step
                        // whatever the wheel delta.
                        if (Mathf.Abs(scroll) > 0.01f) Zoom(Mathf.Sign(scroll) * zoomSpeed);
                    }

                    if (kb != null)
                    {
                        if (kb.fKey.wasPressedThisFrame && !HelpCard.IsOpen) FollowKey();
                        if (kb.leftShiftKey.isPressed) boost = 2.6f;
                        if (kb.wKey.isPressed) fly += Vector3.forward;
                        if (kb.sKey.isPressed) fly += Vector3.back;
                        if (kb.aKey.isPressed) fly += Vector3.left;
                        if (kb.dKey.isPressed) fly += Vector3.right;
                        if (kb.spaceKey.isPressed) fly += Vector3.up;
                        if (kb.leftCtrlKey.isPressed) fly += Vector3.down;
                    }

                    // Gamepad freelook: the left stick flies (same as keyboard). Skipped
                    // while capturing a binding, or the stick would move the camera and
                    // steal the very capture it just armed.
                    if (PadInput.Present && !PadInput.Listening)
                    {
                        Vector2 sStick = PadInput.Stick();
                        Vector2 dpad = PadInput.Dpad();
                        fly += new Vector3(sStick.x, 0f, sStick.y);

                        var rStick = gp != null ? gp.rightStick.ReadValue() : Vector2.zero;
                        // Real right stick orbits; if absent, D-pad left/right orbits so
                        // a controller works with no right stick at all.
                        float orbitX = rStick.x != 0f ? rStick.x : dpad.x;
                        yaw += orbitX * 110f * dt;
                        pitch = Mathf.Clamp(pitch - rStick.y * 70f * dt, 4f, 88f);

                        float zoomIn = Controls.Held(Act.ZoomIn) ? 1f : 0f;
                        float zoomOut = Controls.Held(Act.ZoomOut) ? 1f : 0f;
                        // D-pad up/down zooms, alongside the zoom actions.
                        float zoom = zoomIn - zoomOut + dpad.y;
                        if (Mathf.Abs(zoom) > 0.05f)
                            Zoom(Mathf.Clamp(zoom, -1f, 1f) * 1.6f * dt);

                        var pTurbo = PadInput.Ctl("rightTrigger") ?? PadInput.Ctl("trigger");
                        if (pTurbo != null && pTurbo.isPressed) boost = 2.6f;

                        if (Controls.Pressed(Act.Binoculars) && !HelpCard.IsOpen) FollowKey();
                        if (Controls.Pressed(Act.Back) && Following != null) Unfollow();
                    }

                    // Fly input moves only the free camera and is dropped while following.
                    if (Following == null && fly.sqrMagnitude > 0f)
                    {
                        // Speed grows with distance and never drops below 0.4×. At distance 50 it
                        // is 140 × 0.4 = 56 units/s, or 145.6 with boost.
                        float speed = flySpeed * boost * Mathf.Max(0.4f, dist / 260f) * dt;
                        // Clamping to length 1 keeps diagonals and combined keys and stick from
                        // flying faster.
                        focus += rot * Vector3.ClampMagnitude(fly, 1f) * speed;
                        focus.y = Mathf.Max(focus.y, BattleCatalog.TerrainHeight(focus.x, focus.z) + 1.2f);
                    }
                }
            }

            // The watched plane is gone: hold the camera where it died and look at
            // that spot, until the linger above hands control back.
            if (lostAt >= 0f)
            {
                var rotL = Quaternion.Euler(pitch, yaw, 0);
                var posL = lastPos - rotL * Vector3.forward * dist;
                float floorL = BattleCatalog.TerrainHeight(posL.x, posL.z) + 0.9f;
                if (posL.y < floorL) posL.y = floorL;
                // 1 - exp(-k·dt) gives the same easing at any frame rate. At rate 3 the camera
                // covers about 95% of the gap in one second.
                transform.position = Vector3.Lerp(transform.position, posL,
                    1f - Mathf.Exp(-3f * dt));
                transform.rotation = Quaternion.LookRotation(lastPos - transform.position, Vector3.up);
                // Returning skips normal placement for the whole linger.
                return;
            }

            Vector3 target = Following != null
                ? Following.transform.position
                  + (Following.kind == TargetKind.Plane ? Vector3.zero : Vector3.up * 2.2f)
                : focus;
            rot = Quaternion.Euler(pitch, yaw, 0);
            Vector3 pos = target - rot * Vector3.forward * dist;
            float floor = BattleCatalog.TerrainHeight(pos.x, pos.z) + 0.9f;
            if (pos.y < floor) pos.y = floor;

            if (Following != null)
            {
                // Following eases at rate 9, much faster than the linger's rate 3.
                transform.position = Vector3.Lerp(transform.position, pos, 1f - Mathf.Exp(-9f * dt));
                transform.rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
            }
            else
            {
                // The free camera snaps to its position with no easing.
                transform.position = pos;
                transform.rotation = Quaternion.LookRotation(target - pos, Vector3.up);
            }
        }
    }
}
