/*
 * Drives three kinds of ground bot built on GroundUnit: an infantry soldier, a tank and a towed
 * artillery gun. A static helper spawns their shell projectiles. Each bot sets its own speed,
 * range and fire interval in Awake, narrows targets through TargetMask and sometimes PickTarget,
 * and overrides Fire to send either a Tracer shot or a ballistic shell through Shell.Launch. The
 * soldier adds grenade throws that Update schedules and releases after a short wind-up. The
 * artillery gun runs base.Update only after its tow-deploy phase ends and while a living crew
 * member stands at its post.
 */
using UnityEngine;

namespace WWFlyers
{
    public class SoldierBot : GroundUnit
    {
        /// <summary>
        /// Includes planes, unlike the tank and artillery masks; TankOnly is used only by the
        /// anti-tank grenade search.
        /// </summary>
        static readonly int Mask = Damageable.Mask(TargetKind.Soldier, TargetKind.Tank, TargetKind.Gun, TargetKind.Plane);
        static readonly int TankOnly = Damageable.Mask(TargetKind.Tank);
        /// <summary>
        /// Defaults stay in effect unless ApplyType overrides them; grenadeGap multiplies the
        /// random 16–30 s grenade cooldown.
        /// </summary>
        float jitter = 3.5f, shotDamage = 3.5f, grenadeGap = 1f;
        SoldierAnim anim;
        float nextGrenade, throwAt, nextTankGrenade;
        /// <summary>
        /// A non-null throwTarget marks a throw in progress and blocks both grenade searches until
        /// it is released.
        /// </summary>
        Damageable throwTarget, antiTank;

        protected override int TargetMask => Mask;
        protected override float CoverSearch => 35f;
        protected override float Clearance => 0.8f;
        protected override float SpreadRadius => 12f;

        /// <summary>
        /// Awake assigns speed, range and fireInterval, so ApplyType must run after Awake or those
        /// three would be overwritten; types other than 0, 1 and 2 keep the Awake values, and type
        /// 0 leaves health untouched.
        /// </summary>
        public void ApplyType(int type)
        {
            if (dmg == null) dmg = GetComponent<Damageable>();
            switch (type)
            {
                case 1:
                    speed = 8.5f; range = 120f; fireInterval = 0.22f; jitter = 4f;
                    shotDamage = 2.5f; grenadeGap = 1.2f;
                    if (dmg != null) { dmg.maxHealth = 22f; dmg.Heal(); }
                    break;
                case 2:
                    speed = 10f; range = 230f; fireInterval = 2.4f; jitter = 0.7f;
                    shotDamage = 8f; grenadeGap = 2f;
                    // Type 2 trades rate of fire for range and accuracy and holds back 150 m from
                    // the enemy.
                    stopShortOfEnemy = 150f; keepAway = 150f;
                    if (dmg != null) { dmg.maxHealth = 11f; dmg.Heal(); }
                    break;
                case 0:
                    speed = 13.5f; range = 80f; fireInterval = 0.45f; jitter = 4.5f;
                    shotDamage = 3f; grenadeGap = 0.6f;
                    break;
                default:
                    break;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            speed = 11f; range = 100f; fireInterval = 0.8f;
            anim = GetComponent<SoldierAnim>();
            // Staggers the first general grenade 4–16 s after spawn; nextTankGrenade starts at
            // zero, so the anti-tank search can run on the first frame.
            nextGrenade = Time.time + Random.Range(4f, 16f);
        }

        protected override void Update()
        {
            base.Update();
            if (anim != null) anim.SetEngaged(target != null && !target.Dead && !dmg.Dead && !MatchManager.RoundOver && !FallingBack);
            // base.Update has already run this frame even when dead or after the round ends; only
            // the soldier-specific logic is skipped.
            if (dmg.Dead || MatchManager.RoundOver) return;
            // The wind-up delay lets the grenade animation play before the throw; returning stops
            // a new throw from being scheduled in the same frame.
            if (throwTarget != null && Time.time >= throwAt) { ThrowGrenade(throwTarget); throwTarget = null; return; }
            if (throwTarget == null && Time.time >= nextTankGrenade && MatchManager.I != null && MatchManager.I.State == MatchState.Playing)
            {
                antiTank = Damageable.Nearest(team, transform.position, 55f, TankOnly);
                // Tanks nearer than 8 m are ignored; when no tank qualifies, nextTankGrenade is
                // not advanced, so the search repeats every frame.
                if (antiTank != null && Vector3.Distance(transform.position, antiTank.transform.position) > 8f)
                {
                    throwTarget = antiTank; throwAt = Time.time + 0.6f;
                    nextTankGrenade = Time.time + Random.Range(6f, 12f);
                    // Delays the next general grenade by at least 4 s so the two kinds of throw do
                    // not come back to back.
                    nextGrenade = Mathf.Max(nextGrenade, Time.time + 4f);
                    if (anim != null) anim.OnGrenade();
                    return;
                }
            }
            if (throwTarget == null && Time.time >= nextGrenade && MatchManager.I != null && MatchManager.I.State == MatchState.Playing)
            {
                // The current target is reused unless it is dead or a plane; 999 stands for no
                // target and always falls outside the 12–70 m band.
                var t = target != null && !target.Dead && target.kind != TargetKind.Plane ? target : null;
                float d = t != null ? Vector3.Distance(transform.position, t.transform.position) : 999f;
                if (d < 12f || d > 70f)
                {
                    t = Damageable.Nearest(team, transform.position, 70f, Damageable.Mask(TargetKind.Soldier, TargetKind.Tank, TargetKind.Gun));
                    d = t != null ? Vector3.Distance(transform.position, t.transform.position) : 999f;
                }
                // Example: type 0 with grenadeGap 0.6 waits 9.6–18 s before the next throw, and
                // type 2 waits 32–60 s; with no target in the band, the search retries after 1.5
                // s.
                if (t != null && d > 12f && d < 70f)
                {
                    throwTarget = t; throwAt = Time.time + 0.8f;
                    nextGrenade = Time.time + Random.Range(16f, 30f) * grenadeGap;
                    if (anim != null) anim.OnGrenade();
                }
                else nextGrenade = Time.time + 1.5f;
            }
        }

        /// <summary>
        /// Picks a flight time, then solves for the launch velocity that reaches the aim point
        /// under constant gravity after that time.
        /// </summary>
        void ThrowGrenade(Damageable t)
        {
            if (t == null || t.Dead) return;
            Vector3 from = transform.position + Vector3.up * 3f + transform.forward * 0.8f;
            // Scatter grows with distance: at 40 m, off = 4, so the aim point shifts up to ±4 m on
            // x and z.
            float off = 2f + Vector3.Distance(transform.position, t.transform.position) * 0.05f;
            Vector3 aim = t.transform.position + new Vector3(Random.Range(-off, off), 0f, Random.Range(-off, off));
            // Assumes roughly 18 m/s along the straight line, so 36 m gives 2 s, clamped to
            // 0.9–2.4 s.
            float time = Mathf.Clamp(Vector3.Distance(from, aim) / 18f, 0.9f, 2.4f);
            float g = -Physics.gravity.y;
            Vector3 d = aim - from;
            // Horizontal parts divide evenly over the flight time; adding 0.5·g·t vertically
            // cancels the drop, so with g = 9.81 and t = 2 the throw gains 9.81 m/s upward.
            var vel = new Vector3(d.x / time, d.y / time + 0.5f * g * time, d.z / time);
            Grenade.Launch(from, vel, owner, false);
        }

        protected override void Fire(Damageable t)
        {
            // The shoot animation plays even for the half of anti-air shots that are dropped on
            // the next line.
            if (anim != null) anim.OnShoot();
            bool air = t.kind == TargetKind.Plane;
            if (air && Random.value > 0.5f) return;
            Vector3 origin = transform.position + Vector3.up * 3.3f + transform.forward * 0.8f;
            Vector3 aim = AimPoint(t);
            if (air)
            {
                var pc = t.GetComponent<PlaneController>();
                // Lead equals target velocity times the travel time at 260, the same speed passed
                // to Tracer.Fire.
                if (pc != null) aim += pc.Velocity * Vector3.Distance(origin, aim) / 260f;
            }
            float j = air ? Mathf.Max(6f, jitter) : jitter;
            var rot = Quaternion.LookRotation(aim - origin) * Quaternion.Euler(Random.Range(-j, j), Random.Range(-j, j), 0f);
            // For every range set in this class, range / 230 is at most 1, so the argument comes
            // out as 1.2.
            Tracer.Fire(origin, rot, owner, 260f, shotDamage, Vector3.zero, Mathf.Max(1.2f, range / 230f), 0.1f, true);
        }
    }

    public class TankBot : GroundUnit
    {
        static readonly int Mask = Damageable.Mask(TargetKind.Soldier, TargetKind.Tank, TargetKind.Gun);
        protected override int TargetMask => Mask;
        protected override float CoverSearch => 45f;   // big tanks park behind big cover
        protected override bool CoverBigOnly => true;
        protected override float CoverMinRadius => 2f;
        protected override float Clearance => 4f;      // chassis footprint, not body hull
        protected override float BodyRadius => 8f;
        protected override float TurnRate => 42f;

        protected override void Awake()
        {
            base.Awake();
            speed = 8f; range = 270f; fireInterval = 22f;
            stopShortOfEnemy = 90f; // shoot from behind cover, keep the lane clear
        }

        /// <summary>
        /// Prefers the nearest tank 85% of the time, then a tank or gun 50% of the time, then the
        /// most crowded soldier group; if no soldier qualifies, it falls back to the nearest tank
        /// or gun.
        /// </summary>
        protected override Damageable PickTarget()
        {
            // kill shots: hunt the enemy's tanks and artillery first
            var armor = Damageable.Nearest(team, transform.position, range, Damageable.Mask(TargetKind.Tank));
            if (armor != null && Random.value < 0.85f) return armor;
            var tg = Damageable.Nearest(team, transform.position, range, Damageable.Mask(TargetKind.Tank, TargetKind.Gun));
            if (tg != null && Random.value < 0.5f) return tg;
            Damageable best = null; int bestN = 0; float bestD = float.MaxValue;
            foreach (var d in Damageable.All)
            {
                if (d.Dead || d.Immune || d.kind != TargetKind.Soldier || d.team == team || d.team == Team.Neutral) continue;
                float sd = (d.transform.position - transform.position).sqrMagnitude;
                // Compares squared distances; soldiers within 40 m (1600 squared) are skipped, so
                // the tank shells groups farther away.
                if (sd > range * range || sd < 40f * 40f) continue;
                int n = 0; Vector3 p = d.transform.position;
                foreach (var e in Damageable.All)
                    if (!e.Dead && e.kind == TargetKind.Soldier && e.team == d.team && (e.transform.position - p).sqrMagnitude < 22f * 22f) n++;
                // n counts the candidate itself plus living teammates within 22 m, so a soldier
                // with three nearby allies scores 4; ties go to the nearer one.
                if (n > bestN || (n == bestN && sd < bestD)) { best = d; bestN = n; bestD = sd; }
            }
            return best != null ? best : Damageable.Nearest(team, transform.position, range, Damageable.Mask(TargetKind.Tank, TargetKind.Gun));
        }

        protected override void Fire(Damageable t)
        {
            Vector3 origin = transform.position + Vector3.up * 3.5f + transform.forward * 5f;
            Vector3 aim = AimPoint(t) + Random.insideUnitSphere * 3f;
            Vector3 dir = aim - origin;
            float dist = dir.magnitude;
            // Fixed 130 m/s muzzle speed with a small upward term for drop: at 200 m it adds 3
            // m/s; the radius 24 makes Shell mark it as kind 1.
            Vector3 vel = dir / dist * 130f + Vector3.up * (dist * 0.015f);
            Shell.Launch(BattleCatalog.I.shellPrefab, origin, vel, owner, 24f, 90f, 0.6f);
            FxLibrary.MuzzleBlast(origin, dir, 1f);
        }
    }

    public class ArtilleryBot : GroundUnit
    {
        static readonly int Mask = Damageable.Mask(TargetKind.Soldier, TargetKind.Tank, TargetKind.Gun);
        protected override int TargetMask => Mask;
        /// <summary>
        /// Planes are searched within 1000 m, which is shorter than the 1400 m ground range.
        /// </summary>
        const float AirRange = 1000f;
        bool deploying;
        float postZ;
        GameObject pusher;
        GameObject crew;
        /// <summary>
        /// Called 8 s after the crew or tow pusher is lost, to spawn a replacement.
        /// </summary>
        public System.Func<GameObject> crewFactory;
        /// <summary>
        /// Crew post in the gun's local space, captured by SetCrew; if SetCrew never ran it is the
        /// zero vector, the gun's own origin.
        /// </summary>
        Vector3 localPost;
        bool crewAtPost;
        bool replacing;
        float replaceAt;

        protected override void Awake()
        {
            base.Awake();
            speed = 0f; range = 1400f; fireInterval = 7f;
        }

        /// <summary>
        /// Stores the towing unit only as pusher; the crew field is filled separately by SetCrew or
        /// by a respawn during towing.
        /// </summary>
        public void BeginDeploy(float toZ, GameObject crew) { deploying = true; postZ = toZ; pusher = crew; }

        public void SetCrew(GameObject c)
        {
            crew = c; crewAtPost = true;
            if (c != null) localPost = transform.InverseTransformPoint(c.transform.position);
        }

        /// <summary>
        /// A living crew walks at 9 m/s over the terrain to its post and counts as manned once
        /// within 1 m; crewAtPost then stays true without rechecking. A dead or missing crew starts
        /// an 8 s timer, after which crewFactory supplies a new one that must walk in first.
        /// </summary>
        bool Manned()
        {
            var cd = crew != null ? crew.GetComponent<Damageable>() : null;
            if (cd != null && !cd.Dead)
            {
                if (crewAtPost) return true;
                Vector3 dest = transform.TransformPoint(localPost), p = crew.transform.position;
                Vector3 v = dest - p; v.y = 0f;
                if (v.magnitude < 1f) { crewAtPost = true; return true; }
                p += v.normalized * 9f * Time.deltaTime;
                p.y = BattleCatalog.TerrainHeight(p.x, p.z);
                crew.transform.rotation = Quaternion.LookRotation(v.normalized);
                crew.transform.position = p;
                return false;
            }
            crew = null; crewAtPost = false;
            if (!replacing) { replacing = true; replaceAt = Time.time + 8f; }
            else if (Time.time >= replaceAt && crewFactory != null) { crew = crewFactory(); replacing = false; }
            return false;
        }

        protected override void Update()
        {
            if (!deploying)
            {
                if (dmg.Dead || MatchManager.RoundOver) return;
                // Clearing target while unmanned means the gun resumes with a fresh choice once
                // crewed.
                if (!Manned()) { target = null; return; }
                base.Update();
                return;
            }
            if (dmg.Dead || MatchManager.RoundOver) return;
            // Towing moves only along world z: Allies go toward +z and every other team toward −z.
            float dir = team == Team.Allies ? 1f : -1f;
            Vector3 p = transform.position;
            // wait until someone is hitching a tow
            var pd = pusher != null ? pusher.GetComponent<Damageable>() : null;
            if (pd == null || pd.Dead)
            {
                pusher = null; crew = null; crewAtPost = false;
                if (!replacing) { replacing = true; replaceAt = Time.time + 8f; }
                else if (Time.time >= replaceAt && crewFactory != null) { pusher = crewFactory(); crew = pusher; replacing = false; }
                return;
            }
            Vector3 want = p - transform.forward * 7f; want.y = BattleCatalog.TerrainHeight(want.x, want.z);
            Vector3 gap = want - pusher.transform.position; gap.y = 0f;
            // The pusher first walks to a point 7 m behind the gun; the gun moves only once the
            // pusher is within 1.5 m of it.
            if (gap.magnitude > 1.5f)
            {
                Vector3 q = pusher.transform.position + gap.normalized * 9f * Time.deltaTime;
                q.y = BattleCatalog.TerrainHeight(q.x, q.z);
                pusher.transform.position = q;
                pusher.transform.rotation = Quaternion.LookRotation(gap.normalized);
                return;
            }
            // Gun advances 5 m/s, and the pusher is snapped 7 m behind it each frame.
            p.z += dir * 5f * Time.deltaTime;
            p.y = BattleCatalog.TerrainHeight(p.x, p.z);
            transform.position = p;
            if (pusher != null)
            {
                Vector3 h = p - transform.forward * 7f; h.y = BattleCatalog.TerrainHeight(h.x, h.z);
                pusher.transform.position = h;
            }
            // Deployment ends only for Allies or Central once the gun passes postZ; the pusher is
            // then placed at the crew post.
            if ((team == Team.Allies && p.z >= postZ) || (team == Team.Central && p.z <= postZ))
            {
                deploying = false;
                if (pusher != null)
                {
                    Vector3 at = transform.TransformPoint(localPost);
                    at.y = BattleCatalog.TerrainHeight(at.x, at.z);
                    pusher.transform.position = at;
                }
            }
        }

        protected override Damageable PickTarget()
        {
            var air = Damageable.Nearest(team, transform.position, AirRange, Damageable.Mask(TargetKind.Plane));
            // Aircraft win 60% of the time when in reach, then tanks or guns 75% of the time,
            // before the base choice.
            if (air != null && Random.value < 0.6f) return air;
            // adjust on armor/artillery first, then infantry
            var tg = Damageable.Nearest(team, transform.position, range, Damageable.Mask(TargetKind.Tank, TargetKind.Gun));
            if (tg != null && Random.value < 0.75f) return tg;
            return base.PickTarget();
        }

        /// <summary>
        /// Pitch of the most recent shot, written by both fire paths and copied to BarrelTilt when
        /// present.
        /// </summary>
        public float AimPitch = 35f;
        BarrelTilt tilt;

        // aircraft: steep lifting shot aimed at the plane's
        // predicted spot, so the shell curves down into it
        void FireAtAircraft(Damageable t, Vector3 from)
        {
            var pc = t.GetComponent<PlaneController>();
            Vector3 vel = pc != null ? pc.Velocity : Vector3.zero;
            Vector3 aim = AimPoint(t);
            float g = -Physics.gravity.y;
            float time = 3f;
            float pitch = 50f, speed = 150f;
            Vector3 targetH = aim;
            // Four fixed-point passes: predict the plane's position after the current flight time
            // (starting at 3 s), set pitch 18° above line of sight within 25–78°, solve v² = g·dx²
            // / (2cos²θ(dx·tanθ − dy)), then update time = dx / (v·cosθ).
            for (int i = 0; i < 4; i++) // a couple of refinements
            {
                targetH = aim + vel * time + Random.insideUnitSphere * 8f;
                Vector3 hd = targetH - from;
                float dy = hd.y; hd.y = 0f;
                // Horizontal distance has a 30 m floor, which keeps the speed formula away from
                // tiny or zero distances.
                float dx = Mathf.Max(30f, hd.magnitude);
                // Example: dx = 400, dy = 200 gives 26.6° + 18° = 44.6°, denom ≈ 197, speed ≈ 89
                // m/s and time ≈ 6.3 s for the next pass.
                pitch = Mathf.Clamp(Mathf.Atan2(dy, dx) * Mathf.Rad2Deg + 18f, 25f, 78f);
                float c = Mathf.Tan(pitch * Mathf.Deg2Rad), ct = Mathf.Cos(pitch * Mathf.Deg2Rad);
                float denom = 2f * ct * ct * (dx * c - dy);
                // A non-positive denominator means no arc at this pitch passes through the point,
                // so pitch jumps to 78° and the denominator gets a floor of 0.5.
                if (denom <= 0.01f) { pitch = 78f; c = Mathf.Tan(pitch * Mathf.Deg2Rad); ct = Mathf.Cos(pitch * Mathf.Deg2Rad); denom = Mathf.Max(0.5f, 2f * ct * ct * (dx * c - dy)); }
                speed = Mathf.Sqrt(g * dx * dx / denom);
                time = dx / (speed * ct);
            }
            // Launch direction uses the last pass's predicted point, flattened, combined with the
            // solved speed and pitch.
            Vector3 dir = targetH - from; dir.y = 0f;
            Vector3 launch = dir.normalized * speed * Mathf.Cos(pitch * Mathf.Deg2Rad)
                             + Vector3.up * speed * Mathf.Sin(pitch * Mathf.Deg2Rad);
            AimPitch = pitch;
            if (tilt == null) tilt = GetComponent<BarrelTilt>();
            if (tilt != null) tilt.pitch = pitch; // barrel tracks the intercept curve
            Shell.Launch(BattleCatalog.I.shellPrefab, from, launch, owner, 26f, 90f, 0.7f);
            FxLibrary.MuzzleBlast(from, launch, 1.3f);
        }

        protected override void Fire(Damageable t)
        {
            Vector3 origin = transform.position + Vector3.up * 3f + transform.forward * 2f;
            if (t.kind == TargetKind.Plane)
            {
                FireAtAircraft(t, origin);
                return;
            }
            // Ground rounds scatter ±14 m on x and z before the arc is solved.
            Vector3 aim = AimPoint(t) + new Vector3(Random.Range(-14f, 14f), 0f, Random.Range(-14f, 14f));
            Vector3 d = aim - origin;
            d.y = 0f;
            float dx = Mathf.Max(30f, d.magnitude);
            float g = -Physics.gravity.y;
            // Pitch falls linearly from 62° at 100 m or less to 26° at 1400 m or more.
            float pitch = Mathf.Lerp(62f, 26f, Mathf.InverseLerp(100f, 1400f, dx));
            float s = Mathf.Sin(pitch * Mathf.Deg2Rad), c = Mathf.Cos(pitch * Mathf.Deg2Rad);
            // Flat-ground range equation v = √(dx·g / sin2θ); height difference is ignored.
            // Example: dx = 750 gives 44°, sin2θ ≈ 0.999 and speed ≈ 86 m/s.
            float speed = Mathf.Sqrt(dx * g / (2f * s * c));
            Vector3 vel = d.normalized * speed * c + Vector3.up * speed * s;
            AimPitch = pitch;
            if (tilt == null) tilt = GetComponent<BarrelTilt>();
            if (tilt != null) tilt.pitch = pitch; // barrel tracks this round's arc
            Shell.Launch(BattleCatalog.I.shellPrefab, origin, vel, owner, 26f, 90f, 0.7f);
            FxLibrary.MuzzleBlast(origin, vel, 1.3f);
        }
    }

    public static class Shell
    {
        /// <summary>
        /// Shells with radius above ShellRadiusSplit get kind 2, others kind 1; ShellFxScale sets
        /// effect size only.
        /// </summary>
        public const float ShellRadiusSplit = 25f, ShellFxScale = 2.2f;
        /// <summary>
        /// Builds an empty root at the launch point facing the velocity, with the visible model as
        /// a child, then attaches a Bomb that carries owner, radius and damage.
        /// </summary>
        public static GameObject Launch(GameObject prefab, Vector3 from, Vector3 vel, Owner owner, float radius, float damage, float scale, ushort src = 0)
{
    var go = new GameObject("Shell");
    GameObject model;
    if (prefab != null)
    {
        model = Object.Instantiate(prefab, go.transform);
        // The prefab copy's colliders and rigidbodies are destroyed immediately, so only the Bomb
        // on the root moves the shell.
        foreach (var c in model.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(c);
        foreach (var r in model.GetComponentsInChildren<Rigidbody>()) Object.DestroyImmediate(r);
        // Prefab copies use half the requested scale and a −90° yaw; the fallback sphere uses a
        // fixed 0.6 and ignores scale.
        model.transform.localScale = Vector3.one * scale * 0.5f;
        model.transform.localRotation = Quaternion.Euler(0f, -90f, 0f);
    }
    else
    {
        model = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        Object.Destroy(model.GetComponent<Collider>());
        model.transform.SetParent(go.transform, false);
        model.transform.localScale = Vector3.one * 0.6f;
    }
    go.transform.position = from;
    go.transform.rotation = Quaternion.LookRotation(vel);
    var bomb = go.AddComponent<Bomb>();
    bomb.owner = owner; bomb.radius = radius; bomb.damage = damage;
    // FX only; damage radius unchanged
    bomb.fxScale = ShellFxScale;
    // Example: the tank's radius 24 gives kind 1 and the artillery's 26 gives kind 2; the same
    // byte goes to the net event.
    bomb.shellKind = (byte)(radius > ShellRadiusSplit ? 2 : 1);
    bomb.Launch(vel);
    FxLibrary.AttachShellSmoke(go.transform);
    // src defaults to 0, and no call in this file passes it.
    WWFlyers.Net.NetEvents.Launch(from, vel, (byte)(radius > ShellRadiusSplit ? 2 : 1), src);
    return go;
}
        // VISUAL-ONLY twin of Shell.Launch (played back on clients). The Bomb
        // is flagged visual-only with no owner or damage, and there is no
        // net call.
        public static GameObject LaunchVisual(GameObject prefab, Vector3 from, Vector3 vel, float scale)
        {
            var go = new GameObject("Shell (visual)");
            GameObject model;
            if (prefab != null)
            {
                model = Object.Instantiate(prefab, go.transform);
                foreach (var c in model.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(c);
                foreach (var r in model.GetComponentsInChildren<Rigidbody>()) Object.DestroyImmediate(r);
                model.transform.localScale = Vector3.one * scale * 0.5f;
                model.transform.localRotation = Quaternion.Euler(0f, -90f, 0f);
            }
            else
            {
                model = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                Object.Destroy(model.GetComponent<Collider>());
                model.transform.SetParent(go.transform, false);
                model.transform.localScale = Vector3.one * 0.6f;
            }
            go.transform.position = from;
            go.transform.rotation = Quaternion.LookRotation(vel);
            var bomb = go.AddComponent<Bomb>();
            // Marked visual-only before Launch; owner, radius, damage, fxScale and shellKind are
            // left unset, unlike in Shell.Launch.
            bomb.visualOnly = true;
            bomb.Launch(vel);
            FxLibrary.AttachShellSmoke(go.transform);
            return go;
        }
    }
}
