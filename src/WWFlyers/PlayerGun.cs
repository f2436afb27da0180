/*
 * Runs a vehicle's cannon turret. Player input or a received rotation moves a target yaw and
 * pitch, and the barrel eases toward that target within a traverse arc around the starting heading
 * and a pitch band. Init must run first: it sets the mode, caches components and records the base
 * heading, and outside Remote mode it registers the static Local instance and locks the cursor.
 * Every shot restarts one reload timer: Client mode only sends a request, and the other modes
 * spawn a shell. AimAndFire aims by iterating a lead solution through numerical trajectory
 * solvers, and PredictArc samples the current trajectory.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// Player cannon : traverse la coque, baisse le canon, tire. Mode réseau : locale
    /// (joueur 1, autorité), distante (on rejoue la rotation reçue) ou client (le tir
    /// est demandé au serveur).
    /// </summary>
    public class PlayerGun : MonoBehaviour
    {
        public enum Mode { Local, Remote, Client }
        /// <summary>
        /// Update clamps this to 0.1–1, so values above 1 cannot speed up aiming.
        /// </summary>
        public static float AimZoom = 1f;   // JUMELLES : coefficient de sensibilité de visée
        public static PlayerGun Local { get; private set; }

        // les instructeurs suivent les coups du joueur : le tir se diffuse pour être vu
        public static event System.Action<GameObject> Fired;
        /// <summary>
        /// Shells launched through TryFireRemote do not raise Fired themselves, so other code can
        /// announce them here.
        /// </summary>
        public static void NotifyFired(GameObject shell) { Fired?.Invoke(shell); }
        /// <summary>
        /// While set, Update skips aiming as well as firing.
        /// </summary>
        public static bool Scouting; // JUMELLES : le joueur regarde avec les jumelles, pas de tir

        public float muzzleSpeed = 130f;
        public float reloadTime = 4f;
        public float minPitch = 5f;
        public float maxPitch = 80f;
        /// <summary>
        /// Degrees allowed on either side of baseYaw.
        /// </summary>
        public float maxTraverse = 85f;
        public float mouseSens = 0.06f;
        public float keyYawRate = 30f;     // clavier : ° / s
        public float keyPitchRate = 20f;
        public float padYawRate = 45f;     // manette
        public float padPitchRate = 30f;

        Mode mode;
        Owner owner;
        Damageable dmg;
        BarrelTilt tilt;
        float baseYaw;
        /// <summary>
        /// Time.time at which the gun is loaded again.
        /// </summary>
        float nextFire;
        /// <summary>
        /// Targets set by input; Yaw and Pitch chase them each frame.
        /// </summary>
        float tYaw;
        float tPitch;

        public float Yaw { get; private set; }
        public float Pitch { get; private set; } = 40f;
        /// <summary>
        /// Signed offset from the base heading, wrapped to -180..180.
        /// </summary>
        public float Traverse => Mathf.DeltaAngle(baseYaw, Yaw);
        /// <summary>
        /// With reloadTime 4 and 1 s still left, the result is 1 - 1/4 = 0.75.
        /// </summary>
        public float ReloadFraction => Mathf.Clamp01(1f - (nextFire - Time.time) / reloadTime);
        public bool Loaded => Time.time >= nextFire;
        public Vector3 Dir => Quaternion.Euler(-Pitch, Yaw, 0f) * Vector3.forward;
        /// <summary>
        /// HeightAt and RangeAt start from the same offset (3 m up, 2 m along the barrel), so their
        /// solutions match real shots.
        /// </summary>
        public Vector3 Muzzle => transform.position + Vector3.up * 3f + Dir * 2f;

        public void Init(Mode m)
        {
            mode = m;
            owner = GetComponent<Owner>();
            dmg = GetComponent<Damageable>();
            // Every later traverse clamp is measured from this spawn heading.
            Yaw = tYaw = transform.eulerAngles.y;
            baseYaw = Yaw;
            tPitch = Pitch;
            // le client ne lève pas le canon lui-même
            if (m != Mode.Client)
            {
                tilt = gameObject.AddComponent<BarrelTilt>();
                tilt.smooth = m == Mode.Remote;
            }
            if (m != Mode.Remote)
            {
                // Local and Client guns both become the static Local instance.
                Local = this;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            Apply();
        }

        void OnDisable()
        {
            // The instance is cleared only if it is still this gun.
            if (Local == this) Local = null;
        }

        void Apply()
        {
            transform.rotation = Quaternion.Euler(0f, Yaw, 0f);
            if (tilt != null) tilt.pitch = Pitch;
        }

        /// <summary>Rejeu d'une rotation reçue du joueur piloté (chef d'équipe).</summary>
        public void ApplyRemote(float yaw, float pitch)
        {
            // Non-finite values are dropped so they cannot corrupt the rotation.
            if (float.IsNaN(yaw) || float.IsNaN(pitch) || float.IsInfinity(yaw) || float.IsInfinity(pitch)) return;
            // DeltaAngle wraps the angle before clamping. With baseYaw 350 and yaw 20, the delta
            // is 30, so Yaw becomes 380, which Euler treats as 20.
            Yaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw, yaw), -maxTraverse, maxTraverse);
            Pitch = Mathf.Clamp(pitch, minPitch, maxPitch);
            Apply();
        }

        /// <summary>Tir à la demande du client (chef d'équipe).</summary>
        public bool TryFireRemote()
        {
            // The gun accepts a request up to 0.25 s before its own reload ends.
            if (dmg == null || dmg.Dead || MatchManager.RoundOver || Time.time < nextFire - 0.25f) return false;
            LaunchShell();
            return true;
        }

        void Update()
        {
            // Remote guns move only through ApplyRemote.
            if (mode == Mode.Remote) return;
            var mm = MatchManager.I;
            if ((dmg != null && dmg.Dead) || mm == null || mm.State != MatchState.Playing || GameUI.UiBlocking || Scouting) return;
            var mouse = Mouse.current;
            float dt = Time.deltaTime;
            // Holding fine aim scales every input source to 30%.
            float precision = Controls.Held(Act.FineAim) ? 0.3f : 1f;

            float dy = 0f, dp = 0f;
            // Clavier (commandes réelles), précise en maintenant Viser
            dy += Controls.Axis(Act.GunLeft, Act.GunRight) * keyYawRate * precision;
            dp += Controls.Axis(Act.GunDown, Act.GunUp) * keyPitchRate * precision;
            if (PadInput.Present)
            {
                var stick = PadInput.Stick();
                var dpad = PadInput.Dpad();
                dy += stick.x * padYawRate * precision;
                dp += stick.y * padPitchRate * precision;
                dp += dpad.y * keyPitchRate * precision;
                dy += dpad.x * keyYawRate * precision;
            }
            float zoom = Mathf.Clamp(AimZoom, 0.1f, 1f);

            // Keyboard and pad rates are in degrees per second, so they are multiplied by dt.
            // Mouse delta is already a per-frame amount and is not.
            tYaw += dy * dt * zoom;
            tPitch += dp * dt * zoom;
            if (mouse != null && Cursor.lockState == CursorLockMode.Locked)
            {
                var mv = mouse.delta.ReadValue();
                tYaw += mv.x * mouseSens * precision * zoom;
                tPitch += mv.y * mouseSens * precision * zoom;
            }
            // The target is clamped before smoothing, so the barrel never chases an angle it
            // cannot reach.
            tYaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw, tYaw), -maxTraverse, maxTraverse);
            tPitch = Mathf.Clamp(tPitch, minPitch, maxPitch);

            // TOURELLE : le canon suit la cible avec un amorti exponentiel.
            float rk = 1f - Mathf.Exp(-16f * dt);
            // rk = 1 - exp(-16·dt) is the share of the remaining gap closed this frame, and it
            // does not depend on frame rate. At dt ≈ 0.0167 (60 fps), rk ≈ 0.23.
            Yaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw,
                Mathf.LerpAngle(Yaw, tYaw, rk)), -maxTraverse, maxTraverse);
            Pitch = Mathf.Clamp(Mathf.Lerp(Pitch, tPitch, rk), minPitch, maxPitch);
            Apply();

            if (Controls.Pressed(Act.CannonFire) && Loaded) Fire();
        }

        void Fire()
        {
            if (mode == Mode.Client) // serveur : le coup-canon confirme le tir
            {
                // The client starts its reload at once and spawns no shell. If NetSession.I is
                // null, the request is dropped but the reload still runs.
                nextFire = Time.time + reloadTime;
                if (NetSession.I != null) NetSession.I.SendGunFire();
                return;
            }
            var shell = LaunchShell();
            Fired?.Invoke(shell);
        }

        GameObject LaunchShell()
        {
            nextFire = Time.time + reloadTime;
            var pos = Muzzle;
            var vel = Dir * muzzleSpeed;
            // The owner's netId is passed when there is a Damageable, otherwise 0.
            var shell = Shell.Launch(BattleCatalog.I.shellPrefab, pos, vel, owner, 26f, 90f, 0.7f,
                dmg != null ? dmg.netId : (ushort)0);
            FxLibrary.MuzzleBlast(pos, vel, 1.3f);
            return shell;
        }

        /// <summary>Tir pilotage : aligne lacet et élévation sur la cible, en compensant son
        /// déplacement lors du vol de l'obus (visée itérée, 4 tours).</summary>
        public bool AimAndFire(Vector3 target, float trim = 0f, Vector3 targetVel = default,
            bool air = false)
        {
            if (mode == Mode.Remote || (dmg != null && dmg.Dead)) return false;
            // For ground targets, lead is horizontal only.
            if (!air) targetVel.y = 0f;
            Vector3 aim = target;
            float newYaw = Yaw, newPitch = Pitch;
            // Each pass aims again at where the target will be after the previous pass's time of
            // flight.
            for (int pass = 0; pass < 4; pass++)
            {
                var to = aim - transform.position;
                to.y = 0f;
                // trim lengthens or shortens the horizontal distance. Targets closer than 5 m
                // abort the shot.
                float dist = to.magnitude + trim;
                if (dist < 5f) return false;
                // Atan2(x, z) gives a Unity heading where 0° points along +z.
                newYaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
                newYaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw, newYaw), -maxTraverse, maxTraverse);
                float tof;
                newPitch = air
                    ? SolvePitchAir(dist, aim.y, newYaw, out tof)
                    : SolvePitch(dist, newYaw, out tof);
                aim = target + targetVel * tof; // la cible s'est déplacée pendant le vol
            }
            // A small random spread is added: ±0.22° yaw and ±0.12° pitch.
            newYaw += Random.Range(-0.22f, 0.22f);
            newPitch += Random.Range(-0.12f, 0.12f);
            Yaw = tYaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw, newYaw), -maxTraverse, maxTraverse);
            Pitch = tPitch = Mathf.Clamp(newPitch, minPitch, maxPitch);
            Apply();
            // The turret is already laid on target when the gun is unloaded, but no shot is fired.
            if (!Loaded) return false;
            Fire();
            return true;
        }

        /// <summary>Élévation du tir direct (bissection sur la portée, jusqu'à 45°).</summary>
        float SolvePitch(float dist, float yaw, out float tof)
        {
            // The search covers only the flat-fire band up to 45°.
            float lo = minPitch, hi = 45f;
            // If even 45° falls short, hi stays at 45 and that value is returned.
            if (RangeAt(hi, yaw, out tof) > dist)
            {
                // 24 halvings shrink the 40° interval to about 2.4e-6°.
                for (int i = 0; i < 24; i++)
                {
                    float mid = (lo + hi) * 0.5f;
                    if (RangeAt(mid, yaw, out tof) < dist) lo = mid; else hi = mid;
                }
                hi = (lo + hi) * 0.5f;
            }
            // This call recomputes tof so it matches the returned pitch.
            RangeAt(hi, yaw, out tof);
            return Mathf.Clamp(hi, minPitch, maxPitch);
        }

        /// <summary>Tir sur cible en hauteur : l'élévation est bissée sur la hauteur de
        /// l'obus à la distance de la cible.</summary>
        float SolvePitchAir(float dist, float height, float yaw, out float tof)
        {
            float g = -Physics.gravity.y;
            // flat = atan(v²/(g·d)) sets the upper search bound. For v = 130, g = 9.81 and d =
            // 1000, it comes to about 59.9°, capped at maxPitch.
            float flat = Mathf.Min(maxPitch, Mathf.Atan(muzzleSpeed * muzzleSpeed
                / (g * Mathf.Max(dist, 1f))) * Mathf.Rad2Deg);
            float lo = minPitch, hi = Mathf.Max(flat, minPitch + 1f);
            // If the lowest pitch already passes at or above the target height, the flattest shot
            // is used.
            if (HeightAt(lo, yaw, dist, out tof) >= height) return lo;     // tendu : assez haut
            // If the top of the band still passes below the target, the best available pitch is
            // returned.
            if (HeightAt(hi, yaw, dist, out tof) < height) return hi;      // élévation maxi : hors course
            for (int i = 0; i < 24; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (HeightAt(mid, yaw, dist, out tof) < height) lo = mid; else hi = mid;
            }
            hi = (lo + hi) * 0.5f;
            HeightAt(hi, yaw, dist, out tof);
            return hi;
        }

        /// <summary>
        /// Integrates gravity into velocity, then velocity into position, in 0.02 s steps (at most
        /// 2500 steps, 50 s) until the shell has covered the horizontal distance. It returns the
        /// world height, which is compared with the world y of aim.
        /// </summary>
        float HeightAt(float pitch, float yaw, float dist, out float tof)
        {
            var dir = Quaternion.Euler(-pitch, yaw, 0f) * Vector3.forward;
            var og = transform.position;
            var pos = og + Vector3.up * 3f + dir * 2f;
            var vel = dir * muzzleSpeed;
            const float dt = 0.02f;
            const int maxSteps = 2500;
            int n = 0;
            for (; n < maxSteps; n++)
            {
                var h = pos - og;
                h.y = 0f;
                if (h.magnitude >= dist) break;
                vel += Physics.gravity * dt;
                pos += vel * dt;
            }
            // If the step cap is reached, tof is 50 s and the height is wherever the shell ended.
            tof = n * dt;
            return pos.y; // hauteur à la distance demandée
        }

        /// <summary>
        /// Uses the same integration as HeightAt but stops at the terrain, with at most 6000 steps
        /// (120 s). The n &gt; 0 guard keeps the first step from counting as an impact.
        /// </summary>
        float RangeAt(float pitch, float yaw, out float tof)
        {
            var dir = Quaternion.Euler(-pitch, yaw, 0f) * Vector3.forward;
            var pos = transform.position + Vector3.up * 3f + dir * 2f;
            var vel = dir * muzzleSpeed;
            const float dt = 0.02f;
            const int maxSteps = 6000;
            int n = 0;
            for (; n < maxSteps; n++)
            {
                vel += Physics.gravity * dt;
                pos += vel * dt;
                if (pos.y <= BattleCatalog.TerrainHeight(pos.x, pos.z) && n > 0) break;
            }
            tof = n * dt;
            // The range is measured from the pivot, matching the distance AimAndFire computes.
            var h = pos - transform.position;
            h.y = 0f;
            return h.magnitude;
        }

        /// <summary>Trajectoire balistique (terrain seul) : point par point jusqu'à l'impact
        /// ou pts.Length. Retourne le nombre de points, landing = dernier point.</summary>
        public int PredictArc(Vector3[] pts, out Vector3 landing)
        {
            // Coarse 0.3 s steps sample the arc for drawing. pts needs at least one slot; with
            // exactly one, landing is the muzzle.
            var pos = Muzzle;
            var vel = Dir * muzzleSpeed;
            const float dt = 0.3f;
            int n = 0;
            pts[n++] = pos;
            while (n < pts.Length)
            {
                vel += Physics.gravity * dt;
                pos += vel * dt;
                float h = BattleCatalog.TerrainHeight(pos.x, pos.z);
                // The impact point is placed on the terrain. n > 1 ignores the first point after
                // the muzzle.
                if (pos.y <= h && n > 1) { pos.y = h; pts[n++] = pos; break; }
                pts[n++] = pos;
            }
            landing = pts[n - 1];
            return n;
        }
    }
}
