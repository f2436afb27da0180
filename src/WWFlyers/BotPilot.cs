/*
 * Flies one AI-controlled plane each frame. Start sets the pilot's role (escort fighter,
 * escort-mode attacker, fighter or bomber) and scales skill and flight rates to match. Update then
 * runs a fixed pipeline: it picks a target on a countdown timer, builds an aim point, and lets
 * later overrides replace that point (bomber evasion, pull-out, altitude limits, field edges).
 * Steer turns the aim point into stick, rudder and throttle, and terrain and collision avoidance
 * take priority there. Shoot fires the guns and releases bombs. Update must set target, aimPoint,
 * haveAim, trackingAir, gunAim and interceptPoint before Steer and Shoot read them in the same
 * frame.
 */
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Start and Update also use PlaneGuns, Owner and Damageable without null checks, so the plane
    /// must carry them too; BombBay and BomberTurrets may be absent.
    /// </summary>
    [RequireComponent(typeof(PlaneController))]
    public class BotPilot : MonoBehaviour
    {
        /// <summary>
        /// Start only raises this, to a floor of 0.80–0.88 depending on role. Update uses it in the
        /// lead factor: 0.6 gives 0.85 + 0.15·0.6 = 0.94 of the relative velocity.
        /// </summary>
        public float skill = 0.6f;                 // aim jitter scales with this
        private PlaneController pc;
        private PlaneGuns guns;
        private BombBay bay;
        private Owner owner;
        private Damageable dmg, target;
        /// <summary>
        /// Seconds left before the next target pick. Start seeds it with a random 0–1 so bots
        /// spawned together don't all retarget on the same frame.
        /// </summary>
        private float retarget;
        private Vector3 aimPoint;
        private bool haveAim;
        /// <summary>
        /// Time until which the aim point is replaced by a climb-out point ahead and above.
        /// </summary>
        private float breakOffUntil;
        /// <summary>
        /// Time of the last successful drop; every release path needs more than 1 s since it.
        /// </summary>
        private float lastBomb;
        private bool groundAttacker;
        /// <summary>
        /// Start time of the current plane chase for escort timeouts; -1 means no chase is running.
        /// </summary>
        private float engagedSince = -1f;
        /// <summary>
        /// Includes soldiers, unlike the tank-and-gun-only groundMask built inside Update; it
        /// serves as the last ground fallback.
        /// </summary>
        private static readonly int GroundMask = Damageable.Mask(TargetKind.Tank, TargetKind.Gun, TargetKind.Soldier);
        static readonly int AirMask = Damageable.Mask(TargetKind.Plane);
        /// <summary>
        /// Read once, when the class is first used; when set, Steer skips the nose-fix latch.
        /// </summary>
        static readonly bool NoNoseFix = Net.NetSession.HasArg("-nonosefix");
        /// <summary>
        /// formWant is the formation speed Steer converts into throttle. lastHitAt starts at -99 so
        /// the 5 s "recently hit" windows are false until a plane actually hits us.
        /// </summary>
        bool inFormation, attacker; float formWant, lastHitAt = -99f, regroupUntil;
        bool aggressive, bomber;
        /// <summary>
        /// End time of the bomber zigzag; each turret attack pushes it 1.6 s ahead.
        /// </summary>
        float evadeUntil;
        BomberTurrets turrets;
        Damageable gunOnly;                       // escort fighters: enemy plane near the bomber to rake with the guns
        BotOrder lastOrder;                        // for resetting target on order change
        float bailAt = -1f;                        // time at which a low-health pilot ejects; -1 = stay fighting
        bool bailRolled;                           // only roll once per bot per life
        /// <summary>
        /// Written only while DemoDirector is active, in Steer.
        /// </summary>
        public string dbg = "";

        void Start()
        {
            pc = GetComponent<PlaneController>();
            guns = GetComponent<PlaneGuns>();
            bay = GetComponent<BombBay>();
            owner = GetComponent<Owner>();
            dmg = GetComponent<Damageable>();
            // Records the hit time only when the last attacker is a plane; ground fire never
            // starts the avenge or escort self-defense windows.
            dmg.Damaged += _ => { var at = dmg.LastAttacker; var d = at ? at.GetComponent<Damageable>() : null; if (d != null && d.kind == TargetKind.Plane) lastHitAt = Time.time; };
            pc.throttle = 0.6f;
            retarget = Random.value;
            // Default split: 35% of pilots prefer ground targets. The fighter branch below rerolls
            // this, and the bomber line overrides it.
            groundAttacker = Random.value < 0.35f;
            // Role branches, checked in order. Escort-mode Allies get a fixed gun damage of 22 and
            // the biggest boosts; escort-mode Central planes become attackers. Outside escort
            // mode, planes with no bay or a bay holding fewer than 8 bombs become aggressive
            // fighters, 60% of them ground attackers. Big-bay planes outside escort mode keep the
            // default skill.
            if (EscortDirector.Active && owner.team == Team.Allies) { aggressive = true; skill = Mathf.Max(skill, 0.88f); guns.damage = 22f; pc.maxSpeed *= 1.12f; pc.pitchRate *= 1.2f; pc.rollRate *= 1.2f; pc.bankTurnRate *= 1.2f; }
            else if (EscortDirector.Active && owner.team == Team.Central) { attacker = true; skill = Mathf.Max(skill, 0.85f); pc.maxSpeed *= 1.10f; pc.pitchRate *= 1.15f; pc.rollRate *= 1.15f; pc.bankTurnRate *= 1.15f; }
            else if (bay == null || bay.max < 8) { aggressive = true; skill = Mathf.Max(skill, 0.80f); groundAttacker = Random.value < 0.6f; guns.damage *= 1.15f;
                pc.maxSpeed *= 1.05f; pc.pitchRate *= 1.08f; pc.rollRate *= 1.08f; pc.bankTurnRate *= 1.08f; }
            // Decided separately from the branches above, so an escort-mode Allied plane with a
            // large bay is both aggressive and a bomber.
            bomber = bay != null && bay.max >= 8;
            if (bomber) { groundAttacker = true; turrets = GetComponent<BomberTurrets>(); }   // bombers hunt ground targets
        }

        // Nearest enemy gun emplacement manned by a human player
        static Damageable HumanGunner(Team team, Vector3 from, float maxDist)
        {
            // Compares squared distances; starting at maxDist² limits the search to maxDist. Ties
            // keep the first match found.
            Damageable best = null; float bd = maxDist * maxDist;
            var all = Damageable.All;
            for (int i = 0; i < all.Count; i++)
            {
                var h = all[i];
                if (h.Dead || h.kind != TargetKind.Gun || h.team == team || h.team == Team.Neutral) continue;
                // Only emplacements whose Owner is flagged human count.
                var o = h.GetComponent<Owner>(); if (o == null || !o.isHuman) continue;
                float d = (h.transform.position - from).sqrMagnitude;
                if (d < bd) { bd = d; best = h; }
            }
            return best;
        }

        // Target chosen by the team's standing order
        Damageable OrderTarget(BotOrder ord, Vector3 p)
        {
            Team mine = owner.team;
            switch (ord)
            {
                // Each plain order searches 4000 m around the plane for the nearest enemy of that
                // kind.
                case BotOrder.Planes: return Damageable.Nearest(mine, p, 4000f, AirMask);
                case BotOrder.Tanks: return Damageable.Nearest(mine, p, 4000f, Damageable.Mask(TargetKind.Tank));
                case BotOrder.Cannons: return Damageable.Nearest(mine, p, 4000f, Damageable.Mask(TargetKind.Gun));
                case BotOrder.Troops: return Damageable.Nearest(mine, p, 4000f, Damageable.Mask(TargetKind.Soldier));
                // Tank-kind units carrying TransportMark: a linear scan of Damageable.All with the
                // same 4000 m squared-distance rule.
                case BotOrder.Transports: { Damageable best = null; float bd = 4000f * 4000f; for (int i = 0; i < Damageable.All.Count; i++)
                    { var d = Damageable.All[i]; if (d.Dead || d.team == mine || d.team == Team.Neutral || d.kind != TargetKind.Tank || d.GetComponent<TransportMark>() == null) continue;
                      float dd = (d.transform.position - p).sqrMagnitude; if (dd < bd) { bd = dd; best = d; } } return best; }
                case BotOrder.Defend:
                    // Searches around the commander, not the pilot. Returns null when the team has
                    // no commander.
                    var cmd = TeamOrders.Commander(mine); if (cmd == null) return null;   // on guard: only threats near the commander
                    var cp = cmd.transform.position;
                    // The ?? operator means ground units within 450 m are considered only when no
                    // enemy plane is within 650 m of the commander.
                    return Damageable.Nearest(mine, cp, 650f, AirMask) ?? Damageable.Nearest(mine, cp, 450f, Damageable.Mask(TargetKind.Tank, TargetKind.Gun, TargetKind.Soldier));
            }
            // Any other order, including DefendBombers, yields null, so Update falls through to
            // its own priorities.
            return null;
        }

        // A badly damaged pilot high enough above ground steps out and parachutes instead of dying in the plane
        bool TryBail()
        {
            // Cleared before the checks, and bailRolled is already set, so a refused bail (round
            // over, under 70 m, no spawner) is not attempted again in this life.
            bailAt = -1f;
            Vector3 t = transform.position;
            // Needs at least 70 m between the plane and the terrain below it.
            if (MatchManager.RoundOver || t.y - BattleCatalog.TerrainHeight(t.x, t.z) < 70f) return false;
            var spawner = FindFirstObjectByType<ArmySpawner>();
            if (spawner == null || BattleCatalog.I == null) return false;
            string who = owner != null && owner.rec != null ? owner.rec.name : "A pilot";
            guns.firing = false;
            BattleStats.RaiseFeed(who + " bailed out", owner.team);
            Debug.Log("[bail] " + who + " bailed out of a damaged plane");
            // Starts the parachutist 2.5 m below the plane along its down axis, carrying the
            // plane's velocity. The coroutine runs on the spawner, so destroying this component
            // does not stop it.
            spawner.StartCoroutine(spawner.BailOut(owner.team, t - transform.up * 2.5f, pc.Velocity, +1, who));
            // Adds EmptyPlane before this component is destroyed; Update returns immediately after
            // a successful bail.
            gameObject.AddComponent<EmptyPlane>();                       // the abandoned plane keeps flying
            Destroy(this);
            return true;
        }

        void Update()
        {
            if (dmg.Dead) return;
            // With maxHealth 100, the roll happens on the first frame health drops below 30.
            if (!bailRolled && dmg.Health < dmg.maxHealth * 0.3f)   // roll once at 30% health: bail soon or keep fighting
            {
                bailRolled = true;
                // A 35% chance of bailing 0.6–2.5 s later; otherwise the pilot fights on for the
                // rest of this life.
                if (!bomber && !MatchManager.RoundOver && Random.value < 0.35f)   // bombers never bail
                    bailAt = Time.time + Random.Range(0.6f, 2.5f);
            }
            if (bailAt > 0f && Time.time >= bailAt && TryBail()) return;
            var bc = BattleCatalog.I;
            Vector3 p = transform.position;
            float ground = BattleCatalog.TerrainHeight(p.x, p.z);
            // Height above the terrain directly below, not above sea level; the altitude rules
            // below all use this.
            float alt = p.y - ground;

            retarget -= Time.deltaTime;
            BotOrder myOrder = TeamOrders.Get(owner.team);
            // Zeroing the timer forces the target block below to run on this same frame.
            if (myOrder != lastOrder) { lastOrder = myOrder; retarget = 0f; }   // the team pointed us at a new job

            if (retarget <= 0f || target == null || target.Dead)
            {
                // Aggressive and attacker pilots hold a target 3.5–5.5 s; others 1.5–2.5 s. Some
                // branches below shorten this.
                retarget = aggressive || attacker ? 3.5f + Random.value * 2f : 1.5f + Random.value;   // veteran pilots hold a target longer
                // In escort mode EscortDirector picks the target. The flag tells it whether this
                // plane still has bombs.
                if (EscortDirector.Active) target = EscortDirector.I.PickTarget(owner.team, p, bay != null && bay.bombs > 0);
                else
                {
                    // Tanks and guns only; the soldier-inclusive GroundMask is kept for
                    // last-resort searches.
                    int groundMask = Damageable.Mask(TargetKind.Tank, TargetKind.Gun);
                    BotOrder ord = TeamOrders.Get(owner.team);
                    var ordered = ord == BotOrder.Free ? null : OrderTarget(ord, p);
                    // Ground attackers react only to planes within 450 m; other pilots react
                    // within 800 m.
                    var nearPlane = Damageable.Nearest(owner.team, p, groundAttacker ? 450f : 800f, AirMask);
                    Damageable avenge = null;   // a plane that hit us recently
                    // Avenge applies to non-bombers hit by a plane in the last 5 s, when that
                    // plane is alive and within 900 m.
                    if (!bomber && Time.time - lastHitAt < 5f && dmg.LastAttacker != null)
                    { var la = dmg.LastAttacker.GetComponent<Damageable>(); if (la != null && !la.Dead && la.kind == TargetKind.Plane && Vector3.Distance(la.transform.position, p) < 900f) avenge = la; }
                    var gunner = HumanGunner(owner.team, p, 2600f);
                    // Bomber priority: an ordered ground target (ordered planes are ignored), then
                    // a human gunner half the time, then the nearest gun or tank within 4000 m,
                    // any ground unit within 3000 m, and finally a plane within 1500 m.
                    if (bomber) {
                        if (ordered != null && ordered.kind != TargetKind.Plane) target = ordered;
                        else if (gunner != null && Random.value < 0.5f) target = gunner;
                        else
                        {
                            target = Damageable.Nearest(owner.team, p, 4000f, Damageable.Mask(TargetKind.Gun, TargetKind.Tank));
                            if (target == null) target = Damageable.Nearest(owner.team, p, 3000f, GroundMask);
                            if (target == null) target = Damageable.Nearest(owner.team, p, 1500f, AirMask);
                        }
                    }
                    else if (ordered != null) target = ordered;          // the team order trumps everything below
                    else if (avenge != null) { target = avenge; retarget = 0.8f; }   // self-defense overrides the plan, briefly
                    else if (ord == BotOrder.Defend && TeamOrders.Commander(owner.team) != null) target = null;   // hold close: orbit the commander
                    else if (nearPlane != null) target = nearPlane;
                    else
                    {
                        // Within 2600 m, human-manned guns draw ground attackers 55% of the time
                        // and fighters 30%.
                        if (gunner != null && Random.value < (groundAttacker ? 0.55f : 0.3f)) { target = gunner; }
                        else if (groundAttacker)
                        {
                            // Ground attackers: tanks or guns within 3600 m (aggressive) or 2400
                            // m, then a plane within 700 m, then any ground unit within 1400 m.
                            target = Damageable.Nearest(owner.team, p, aggressive ? 3600f : 2400f, groundMask);
                            if (target == null) target = Damageable.Nearest(owner.team, p, 700f, AirMask);
                            if (target == null) target = Damageable.Nearest(owner.team, p, 1400f, GroundMask);
                        }
                        else
                        {
                            // Fighters look for planes within 2200 m first. Aggressive fighters
                            // outside escort mode may then switch to a ground strike.
                            target = Damageable.Nearest(owner.team, p, 2200f, AirMask);
                            if (aggressive && !EscortDirector.Active)
                            {
                                var strike = Damageable.Nearest(owner.team, p, 2800f, groundMask);
                                // The switch to a ground target happens only if no enemy plane is
                                // within 800 m, and then only 45% of the time.
                                if (strike != null && Damageable.Nearest(owner.team, p, 800f, AirMask) == null && Random.value < 0.45f) target = strike;
                            }
                            if (target == null) target = Damageable.Nearest(owner.team, p, 2400f, groundMask);
                            if (target == null) target = Damageable.Nearest(owner.team, p, 1400f, GroundMask);
                        }
                    }
                }
            }
            // Cleared every frame, so TightGunnery fires only while this frame's check found a
            // plane.
            gunOnly = null;   // set below if an escort fighter should rake a plane near the bomber
            bool gunnerEscort = EscortDirector.Active && owner.team == Team.Allies && !bomber
                                && TeamOrders.Get(Team.Allies) == BotOrder.DefendBombers;
            if (gunnerEscort)
            {
                // A valid enemy must be alive, an opposing plane, and within 900 m of us. Its
                // distance to the bomber must be under 560 m, or under 700 m once a chase is
                // running, so a chase near the edge doesn't flicker on and off.
                var haveEnemy = target != null && !target.Dead && target.kind == TargetKind.Plane && target.team != owner.team
                               && EscortDirector.I.DistToBomber(target.transform.position) < (engagedSince >= 0f ? 700f : 560f)
                               && Vector3.Distance(target.transform.position, p) < 900f;
                // Same 5 s window as lastHitAt: something hit us recently and an attacker is
                // recorded.
                var beingTaken = Time.time - lastHitAt < 5f && dmg.LastAttacker != null;
                Damageable raidShot = null;
                if (beingTaken)
                {
                    var la = dmg.LastAttacker.GetComponent<Damageable>();
                    // Shoots back only at an opposing live plane within 500 m.
                    if (la != null && !la.Dead && la.kind == TargetKind.Plane && la.team != owner.team && Vector3.Distance(la.transform.position, p) < 500f) raidShot = la;
                }
                // Self-defense overrides everything. It clears regroup and restarts the chase
                // clock, which the aggressive block below then sets to now.
                if (raidShot != null) { target = raidShot; regroupUntil = 0f; engagedSince = -1f; }
                else if (!haveEnemy)
                {
                    // With no valid enemy the escort returns to its slot, but may still rake an
                    // enemy plane within 380 m.
                    target = null;
                    gunOnly = Damageable.Nearest(owner.team, p, 380f, AirMask);
                }
            }
            if (aggressive && EscortDirector.Active) {   // escorts break off chases that drift away from the bomber or last too long
                float bd = EscortDirector.I.DistToBomber(p);
                if (target != null && target.kind == TargetKind.Plane) {
                    if (engagedSince < 0f) engagedSince = Time.time;
                    // Breaks off when the target is over 700 m from the bomber, when we are over
                    // 800 m from it, or after 14 s of continuous chase.
                    bool disengage = EscortDirector.I.DistToBomber(target.transform.position) > 700f || bd > 800f, timeOut = Time.time - engagedSince > 14f;
                    // Retarget in 0.3 s, and regroup for 4 s after a timeout or 3 s after
                    // drifting.
                    if (disengage || timeOut) { target = null; retarget = 0.3f; regroupUntil = Time.time + (timeOut ? 4f : 3f); engagedSince = -1f; }
                } else engagedSince = -1f;
                // While regrouping, only targets within 160 m are kept.
                if (Time.time < regroupUntil && target != null && Vector3.Distance(p, target.transform.position) > 160f) target = null;
            }
            bool chasingPlane = target != null && target.kind == TargetKind.Plane;
            // haveAim can still be changed by the bomber evasion, altitude and boundary overrides
            // below.
            haveAim = target != null;

            if (haveAim)
            {
                // Base aim point is the target's position; planes get lead and ground targets get
                // a height offset.
                aimPoint = target.transform.position;
                if (chasingPlane)
                {
                    // Lead the target: relative velocity over time-to-go, iterated (projectile speed 420 m/s)
                    var tpc = target.GetComponent<PlaneController>();
                    float targetDist = Vector3.Distance(p, aimPoint);
                    if (tpc)
                    {
                        // Aggressive and attacker pilots lead by the full relative velocity.
                        // Others use 0.85–1.0 depending on skill.
                        float lead = aggressive || attacker ? 1.0f : 0.85f + 0.15f * skill;
                        Vector3 relV = (tpc.Velocity - pc.Velocity) * lead;
                        Vector3 at = target.transform.position;
                        float tg = targetDist / 420f;
                        // Fixed-point iteration on flight time. A target 840 m away gives tg = 2
                        // s, so the aim moves by relV·2; distance and tg are then recomputed,
                        // three passes in all.
                        for (int i = 0; i < 3; i++) { aimPoint = at + relV * tg; tg = Vector3.Distance(p, aimPoint) / 420f; }
                        // intercept point for flying toward the target before the nose is on
                        float spd = Mathf.Max(25f, pc.speed);
                        // Time to reach the target at our own speed, with speed floored at 25 m/s
                        // and time capped at 5 s. At 600 m and 120 m/s that is 5 s, so the point
                        // is the target's position plus 5 s of its velocity.
                        float tToIcept = Mathf.Clamp(targetDist / spd, 0f, 5f);
                        interceptPoint = at + tpc.Velocity * tToIcept;
                    }
                    else interceptPoint = aimPoint;
                    // Remembered so Update can later tell whether any override replaced the lead
                    // point.
                    gunAim = aimPoint;
                }
                else aimPoint += Vector3.up * 30f;
            }
            else if (EscortDirector.Active)
            {
                // escorts keep their formation slot around the bomber
                if (owner.team == Team.Allies && EscortDirector.I.PatrolSlot(p, EscortDirector.I.EscortRank(GetInstanceID()), out var slotPos, out var slotVel))
                {
                    // Splits the offset to our slot into a component along the slot's motion and a
                    // sideways component.
                    Vector3 toSlot = slotPos - p;
                    // Heads along the slot's velocity; falls back to our own nose when the slot is
                    // nearly still.
                    Vector3 fwd = slotVel.sqrMagnitude > 0.01f ? slotVel.normalized : transform.forward;
                    float along = Vector3.Dot(toSlot, fwd), slotSpeed = slotVel.magnitude;
                    Vector3 side = toSlot - fwd * along;
                    // Speeds up or slows down by 0.35 m/s per metre ahead or behind, kept between
                    // 55% of slot speed and slot speed + 38. With a 60 m/s slot, 40 m ahead gives
                    // 74; 200 m ahead would give 130, clamped to 98.
                    float spd = Mathf.Clamp(slotSpeed + along * 0.35f, slotSpeed * 0.55f, slotSpeed + 38f);
                    // Sideways correction is 0.35 per metre off track, capped at 26 m/s.
                    Vector3 wish = fwd * spd + Vector3.ClampMagnitude(side * 0.35f, 26f);
                    // Read by Steer's formation throttle branch.
                    formWant = wish.magnitude;
                    inFormation = true;
                    // Aims 250 m along the desired velocity, so steering follows the formation
                    // correction.
                    aimPoint = p + wish.normalized * 250f;
                }
                else { aimPoint = EscortDirector.I.PatrolPoint(owner.team, p, Mathf.Abs(GetInstanceID())); inFormation = false; }
            }
            else
            {
                // With no foe, circle the team's HQ when defending, else patrol over the enemy trench
                var hq = TeamOrders.Get(owner.team) == BotOrder.Defend ? TeamOrders.Commander(owner.team) : null;
                if (hq != null)
                {
                    int id = Mathf.Abs(GetInstanceID());
                    // Orbit at 0.3 rad/s, with a phase of 0–6.27 rad set by instance id. Radius is
                    // 170–290 m in 30 m steps of id % 5, so idle bots spread around the commander.
                    float patrolAngle = Time.time * 0.3f + (id % 628) * 0.01f, patrolRadius = 170f + (id % 5) * 30f;   // hold points stay above ground+100
                    aimPoint = hq.transform.position + new Vector3(Mathf.Cos(patrolAngle), 0, Mathf.Sin(patrolAngle)) * patrolRadius;
                    // Sits 30, 55 or 80 m above the commander by id % 3, but never under 100 m
                    // above the terrain at that point.
                    aimPoint.y = Mathf.Max(hq.transform.position.y + 30f + (id % 3) * 25f, BattleCatalog.TerrainHeight(aimPoint.x, aimPoint.z) + 100f);
                }
                else aimPoint = bc.TrenchPoint(TeamInfo.Opposite(owner.team), Mathf.Sin(Time.time * 0.05f + GetInstanceID()) * 200f) + Vector3.up * 90f;
            }
            if (bomber)
            {
                // Each turret attack keeps the zigzag going for another 1.6 s.
                if (turrets != null && turrets.Attacked) evadeUntil = Time.time + 1.6f;
                if (Time.time < evadeUntil)
                {
                    // Zigzag: cross track, alternating sides every 1.7 s, altitude stepping too
                    int leg = Mathf.FloorToInt(Time.time / 1.7f);
                    // Leg parity flips the turn side every 1.7 s. At t = 5.2 s, leg = 3, so sgn =
                    // -1.
                    float sgn = leg % 2 == 0 ? 1f : -1f;
                    // Horizontal heading, with world forward as a fallback when the nose points
                    // straight up or down.
                    Vector3 fwd = transform.forward; fwd.y = 0; fwd = fwd.sqrMagnitude < 0.01f ? Vector3.forward : fwd.normalized;
                    Vector3 right = Vector3.Cross(Vector3.up, fwd);
                    // Forward plus 0.9 of the right vector is a heading about 42° off track, left
                    // or right.
                    aimPoint = p + (fwd + right * sgn * 0.9f).normalized * 500f;
                    // leg % 3 steps the target height by -60, 0 or +60 m, never below 100 m above
                    // the ground.
                    aimPoint.y = Mathf.Max(ground + 100f, p.y + ((leg % 3) - 1) * 60f);
                    // Marks the evasion point as aimed and cancels any pull-out so the zigzag
                    // isn't replaced.
                    haveAim = true; breakOffUntil = 0f;
                }
            }
            // Outside escort mode, straying more than 300 m past the field's half-width or 500 m
            // past its half-length sends the plane toward the centre.
            if (!EscortDirector.Active)
            {
                // Stay in the field: head back toward center far outside it
                if (Mathf.Abs(p.x) > bc.fieldHalfWidth + 300f || Mathf.Abs(p.z) > bc.fieldHalfLength + 500f) aimPoint = new Vector3(0f, ground + 100f, 0f);
            }

            // A non-plane aim (ground target or bomber zigzag) below 110 m starts a 4 s climb-out.
            if (!chasingPlane && haveAim && alt < 110f) breakOffUntil = Time.time + 4f;   // too low over a ground target: pull out
            if (Time.time < breakOffUntil)
            {
                // Climbs away 400 m ahead and 200 m up.
                aimPoint = p + transform.forward * 400f + Vector3.up * 200f;
            }

            // Too high, nose too far up, near a stall or diving too low: fly level ahead and adjust altitude
            if (alt > (EscortDirector.Active ? 560f : 300f) || transform.forward.y > 0.62f || (pc.speed < pc.stallSpeed + 9f && transform.forward.y > 0.15f || transform.forward.y < -0.38f && alt < 450f))
            {
                // Level heading, with world forward as the fallback when the nose is near
                // vertical.
                Vector3 flat = transform.forward; flat.y = 0; flat = flat.sqrMagnitude < 0.01f ? Vector3.forward : flat.normalized;
                // Vertical offset: when too high, descend by 200 − alt (alt 400 gives −200);
                // otherwise climb by 160 − alt, but only when below 160.
                aimPoint = p + flat * 500f + Vector3.up * (alt > (EscortDirector.Active ? 560f : 300f) ? Mathf.Min(0f, 200f - alt) : Mathf.Max(0f, 160f - alt));
                // Aim survives only in the low steep-dive case; the other triggers disable firing
                // and bomb runs for this frame.
                haveAim = transform.forward.y < -0.38f && alt < 450f && haveAim;
                breakOffUntil = 0f;
            }

            // Don't ram the fence
            var mm = MatchManager.I; float bx = mm ? mm.boundsX : 800f, bz = mm ? mm.boundsZ : 1050f;
            // Projects the nose 3.5 s ahead at current speed to catch a boundary we are about to
            // cross.
            Vector3 lookahead = p + transform.forward * pc.speed * 3.5f;
            // Escort mode uses tighter margins to the bounds. Without a MatchManager the bounds
            // default to 800 by 1050.
            float wallBack = EscortDirector.Active ? 90f : 350f, wallTight = EscortDirector.Active ? 50f : 200f;
            if (Mathf.Abs(p.x) > bx - 300f || Mathf.Abs(p.z) > bz - (wallBack) || Mathf.Abs(lookahead.x) > bx - 150f || Mathf.Abs(lookahead.z) > bz - wallTight)
            {
                // Heads for the escort anchor or the field centre. Clearing haveAim also blocks
                // guns, bomb runs and tracking.
                aimPoint = EscortDirector.Active ? EscortDirector.I.AnchorPos : new Vector3(0f, ground + 130f, 0f);
                breakOffUntil = 0f; haveAim = false;
            }

            // A bomb run is recognised only when the aim point is still exactly the ground target
            // plus 30 m, meaning no override moved it, and bombs remain.
            bool bombRun = !chasingPlane && haveAim && target != null && bay != null && bay.bombs > 0 && (aimPoint - (target.transform.position + Vector3.up * 30f)).sqrMagnitude < 1f;
            float aimOff = haveAim ? Vector3.Angle(transform.forward, aimPoint - p) : 180f;
            float dist = haveAim ? (aimPoint - p).magnitude : 9999f;
            // Tight tracking needs a non-bomber chasing a plane within 22° and 700 m, more than 90
            // m above ground, and upright.
            trackingAir = chasingPlane && haveAim && !bomber && aimOff < 22f && dist < 700f && alt > 90f && transform.up.y > 0.6f;   // attitude gate: only track while upright
            // When not yet tracking and the lead point is unchanged, fly the intercept course
            // instead.
            if (chasingPlane && haveAim && !trackingAir && aimPoint == gunAim) aimPoint = interceptPoint;   // fly an intercept course until the nose is on
            // Steering still runs after the round ends; only weapons are shut off.
            Steer(aimPoint, ground, alt, bombRun, bombRun ? target.transform.position : Vector3.zero);
            if (MatchManager.RoundOver) { guns.firing = false; return; }

            // Must follow Steer's trackingAir use and come before TightGunnery, since Shoot clears
            // firing that TightGunnery may set again.
            Shoot(chasingPlane, p);
            if (gunnerEscort && gunOnly != null) TightGunnery(p);
        }

        /// <summary>
        /// A latch kept across frames: once set it stays until the nose drops back.
        /// </summary>
        float noseDir;  // 0 = nose fix off, -1/+1 = pitch that way
        // Escort fighters fire at an enemy plane close to them while holding formation
        void TightGunnery(Vector3 p)
        {
            var gv = gunOnly.GetComponent<PlaneController>();
            // Lead uses the full relative velocity, with no skill factor, and zero when the target
            // has no controller.
            Vector3 tp = gunOnly.transform.position, relV = gv ? gv.Velocity - pc.Velocity : Vector3.zero;
            float dist = Vector3.Distance(p, tp), tg = dist / 420f;
            Vector3 aim = tp;
            // Same three-pass flight-time iteration at 420 m/s as Update.
            for (int i = 0; i < 3; i++) { aim = tp + relV * tg; tg = Vector3.Distance(p, aim) / 420f; }
            guns.assistTarget = gunOnly; guns.assist = 0.9f;
            float offDeg = Vector3.Angle(transform.forward, aim - p);
            // Fires when the target's 10 m half-size fits inside the nose cone, clamped to
            // 1.5–6.5°. At 200 m that is about 2.9°.
            float limit = Mathf.Clamp(Mathf.Atan2(10f, Mathf.Max(dist, 40f)) * Mathf.Rad2Deg, 1.5f, 6.5f);
            if (dist < 450f && offDeg < limit) guns.firing = true;
        }

        /// <summary>
        /// Written in Update before Steer is called, and read there in the same frame.
        /// </summary>
        private bool trackingAir;
        void Steer(Vector3 point, float ground, float alt, bool bombRun = false, Vector3 bombTarget = default)
        {
            Vector3 to = point - transform.position;
            Vector3 local = transform.InverseTransformDirection(to.normalized);
            // Zero when the point lies straight above the wings in the plane's own frame, so
            // pulling back brings the nose to it.
            float rollErr = Mathf.Atan2(local.x, local.y) * Mathf.Rad2Deg;                 // signed roll to put the target above the wings
            float offDeg = Mathf.Acos(Mathf.Clamp(local.z, -1f, 1f)) * Mathf.Rad2Deg;
            // A 35° roll error gives full roll input.
            float sx = Mathf.Clamp(rollErr / 35f, -1f, 1f);
            if (offDeg < 3f) sx = 0f;                                                     // nose on the point: don't flutter
            bool steep = offDeg > 18f;
            // Pitch grows with angle off the nose up to 18°. It drops to 15% when the point is
            // more than 70° around in roll, unless the point is more than 120° off the nose.
            float sy = Mathf.Clamp01(offDeg / 18f) * (Mathf.Abs(rollErr) < 70f || offDeg > 120f ? 1f : 0.15f);  // don't pull into a point that's off to the side — roll first
            if (offDeg < 3f) sy = Mathf.Clamp(local.y * 8f, -1f, 1f);                     // fine pitch trim near the point
            float rudder = 0f;
            // Current bank in degrees; 0 means wings level.
            float bank = Mathf.Atan2(-transform.right.y, transform.up.y) * Mathf.Rad2Deg;

            if (trackingAir && !bombRun) {
                // Tracking flies with rudder and elevator directly, full at 4° of yaw or 5° of
                // elevation, while rolling wings-level at 25° per unit of stick.
                float yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg, el = Mathf.Atan2(local.y, local.z) * Mathf.Rad2Deg;
                rudder = Mathf.Clamp(yaw / 4f, -1f, 1f); sy = Mathf.Clamp(el / 5f, -1f, 1f);
                sx = Mathf.Clamp(-bank / 25f, -1f, 1f);
            }
            else if (bombRun) BombRunControls(bombTarget, out sx, out sy, out rudder);
            else if (Mathf.Abs(Mathf.DeltaAngle(0f, bank + rollErr)) > 100f) UprightTurn(to, out sx, out sy, out rudder);

            // Reports which steering mode won this frame and the inputs it chose.
            if (DemoDirector.Active) dbg = (noseDir != 0f ? "NOSE " : "") + (trackingAir && !bombRun ? "track" : bombRun ? "bomb" : Mathf.Abs(Mathf.DeltaAngle(0f, bank + rollErr)) > 100f ? "upright" : "plain") + " want " + sx.ToString("F2") + "," + sy.ToString("F2") + " rollErr " + rollErr.ToString("F0") + " off " + offDeg.ToString("F0");
            // Nose fix: when the nose is far up, pitch it back down until level again
            if (!NoNoseFix) {
            float fy = transform.forward.y;
            // Latches when the nose is above about 53°: push down when upright, pull up when
            // inverted.
            if (noseDir == 0f && fy > 0.8f) noseDir = transform.up.y > -0.1f ? -1f : 1f;           // nose way up, upright: pitch down; inverted: pitch up
            else if (noseDir != 0f && fy < 0.45f) noseDir = 0f;                                    // level again
            // The nose fix overrides every mode chosen above.
            if (noseDir != 0f) { sx = 0f; sy = noseDir; rudder = 0f; }
            }

            // Terrain avoidance along the flight path
            Vector3 nearAhead = transform.position + transform.forward * pc.speed * 3f, farAhead = transform.position + transform.forward * pc.speed * 1.5f;
            // Worst terrain clearance of two points, at 3 s and 1.5 s of travel along the nose.
            float clearance = Mathf.Min(nearAhead.y - BattleCatalog.TerrainHeight(nearAhead.x, nearAhead.z), farAhead.y - BattleCatalog.TerrainHeight(farAhead.x, farAhead.z));
            float sink = transform.forward.y * pc.speed;
            // At 80 m/s with forward.y = −0.3, sink is −24 m/s; at 100 m altitude, 100/24 ≈ 4.2 s
            // triggers recovery.
            bool sinkCollapse = sink < -2f && alt / -sink < 4.5f;   // ground within 4.5 s at the current sink rate
            // Terrain recovery returns early, skipping collision avoidance and the normal throttle
            // rules.
            if ((alt < 110f && transform.up.y < 0.35f || alt < 70f || clearance < 55f) || sinkCollapse)
            {
                if (DemoDirector.Active) dbg += " TERRAIN";
                // When wing tilt exceeds 0.3, rolls toward level at 0.8; otherwise keeps the
                // planned roll, limited to ±0.6.
                float roll = Mathf.Abs(transform.right.y) > 0.3f ? -Mathf.Sign(-transform.right.y) * 0.8f : Mathf.Clamp(sx, -0.6f, 0.6f);
                // Full pull only when fairly upright; a weak pull when tilted; none when inverted,
                // where pulling would point the nose at the ground.
                float pull = transform.up.y > 0.35f ? 1f : transform.up.y > -0.2f ? 0.3f : 0f;
                pc.stick = new Vector2(roll, pull); pc.yawInput = 0f; pc.throttleDelta = 0.5f; return;
            }

            // Collision avoidance with other planes
            foreach (var tgt in Damageable.All)
            {
                if (tgt == dmg || tgt.kind != TargetKind.Plane || tgt.Dead) continue;
                Vector3 off = tgt.transform.position - transform.position; float m = off.magnitude;
                if (m > 110f)
                {
                    // Planes beyond 110 m are checked only up to 380 m. Friendly bombers with
                    // BomberFlight are skipped at that range.
                    if (m > 380f || (tgt.team == owner.team && tgt.GetComponent<BomberFlight>() != null)) continue;   // far away, or a friendly bomber
                    var tpc = tgt.GetComponent<PlaneController>();
                    if (tpc == null) continue;
                    Vector3 rv = tpc.Velocity - pc.Velocity; float rv2 = rv.sqrMagnitude;   // relative velocity
                    if (rv2 < 1f) continue;
                    // Closest-approach time is −(off·rv)/|rv|². Something 200 m ahead closing at
                    // 100 m/s gives t = 2 s.
                    float t = -Vector3.Dot(off, rv) / rv2;   // time of closest approach
                    if (t <= 0.05f || t > 2.3f) continue;
                    // Avoids only when the closest approach falls 0.05–2.3 s ahead with a miss
                    // distance under 32 m.
                    if ((off + rv * t).magnitude > 32f) continue;
                    Vector3 it = transform.InverseTransformDirection(off / m);
                    // Rolls away from the other plane's side, and pushes if it is above or pulls
                    // if below. The first threat found wins.
                    pc.stick = new Vector2(it.x >= 0 ? -1f : 1f, it.y > 0 ? -0.6f : 0.8f); pc.yawInput = 0f; return;
                }
                Vector3 ov = transform.InverseTransformDirection(off / Mathf.Max(0.1f, m));
                // Within 110 m, only planes inside a cone of about 57° ahead trigger a break.
                if (ov.z >= 0.55f) { pc.stick = new Vector2(ov.x >= 0 ? -1f : 1f, ov.y > 0 ? -0.6f : 0.8f); pc.yawInput = 0f; return; }
            }

            // The stick slews toward the wanted input at 2.2 units/s, or 7 while tracking or in
            // the nose fix, so ordinary steering stays smooth.
            pc.stick = Vector2.MoveTowards(pc.stick, new Vector2(sx, sy), (trackingAir || noseDir != 0f ? 7f : 2.2f) * Time.deltaTime); pc.yawInput = rudder;
            // Formation throttle: wanted speed plus a climb allowance, mapped onto the 0–1 range
            // from min to max speed. The throttle then moves at 3× the gap, limited to ±0.6.
            if (inFormation && target == null && EscortDirector.Active) { float wantExp = formWant + transform.forward.y * pc.climbSlowdown; float cmdV = Mathf.Clamp01(Mathf.InverseLerp(pc.minSpeed, pc.maxSpeed, wantExp)); pc.throttleDelta = Mathf.Clamp((cmdV - pc.throttle) * 3f, -0.6f, 0.6f); return; }
            // Throttle rules apply in order, and each later rule can override the earlier ones:
            // full power when more than 50° off the point, slight cut when within 10°.
            float td = offDeg > 50f ? 1f : offDeg < 10f ? -0.3f : 0f;
            // Idle formation flying without aim trims the throttle back toward 0.55.
            if (inFormation && !haveAim) td = pc.throttle > 0.55f ? -0.4f : 0f;
            // No further power increase above 0.78, or above 1.0 for aggressive and attacker
            // pilots.
            if (pc.throttle > (aggressive || attacker ? 1.0f : 0.78f) && td > 0f) td = 0f;
            // A plane-chaser slower than 36 m/s always goes to full power.
            if (target != null && target.kind == TargetKind.Plane && pc.speed < 36f) td = 1f;
            if (pc.throttle < 0.5f && td < 0f) td = 0f;
            // Below 0.5 the throttle isn't cut further; below 0.4 it is pushed up.
            if (pc.throttle < 0.4f) td = 0.5f;
            pc.throttleDelta = td;
        }

        // Turn toward a point behind or far to the side: level the wings, then a banked turn
        private void UprightTurn(Vector3 to, out float sx, out float sy, out float rudder)
        {
            Vector3 fwH = new Vector3(to.x, 0, to.z);
            Vector3 uprightFwd = transform.forward; uprightFwd.y = 0;
            float rollNow = Mathf.Atan2(-transform.right.y, transform.up.y) * Mathf.Rad2Deg;
            float elevNow = Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f)) * Mathf.Rad2Deg;
            // Nearly inverted, or heading undefined: level the wings before turning.
            if (transform.up.y < 0.3f || uprightFwd.sqrMagnitude < 0.01f || fwH.sqrMagnitude < 1f) { sx = Mathf.Clamp(-rollNow / 25f, -1f, 1f); sy = 0f; rudder = 0f; return; }   // keep wings level first
            float headingErr = Vector3.SignedAngle(uprightFwd, fwH, Vector3.up);
            // Banks up to 60° when the point is more than 90° off heading, otherwise 45°. A 30°
            // heading error asks for 27° of bank.
            float bankCap = Mathf.Abs(headingErr) > 90f ? 60f : 45f;
            float targetRoll = Mathf.Clamp(headingErr * 0.9f, -bankCap, bankCap);
            sx = Mathf.Clamp((targetRoll - rollNow) / 25f, -1f, 1f);
            rudder = Mathf.Clamp(headingErr / 15f, -1f, 1f);
            float targetElev = Mathf.Clamp(Mathf.Asin(Mathf.Clamp(to.normalized.y, -1f, 1f)) * Mathf.Rad2Deg, -30f, 25f);
            // Pitch closes the elevation gap at 12° per unit of stick; the target elevation is
            // clamped to −30..25°. A 45° bank adds about 0.18 of extra pull.
            sy = Mathf.Clamp((targetElev - elevNow) / 12f + Mathf.Abs(Mathf.Sin(rollNow * Mathf.Deg2Rad)) * 0.25f, -1f, 1f);   // extra pull to hold altitude in the bank
        }

        // Bomb run: fly roughly wings-level over the target at bombing altitude
        void BombRunControls(Vector3 targetPos, out float sx, out float sy, out float rudder)
        {
            Vector3 p = transform.position, fwd = transform.forward; fwd.y = 0;
            float rollNow = Mathf.Atan2(-transform.right.y, transform.up.y) * Mathf.Rad2Deg;
            float elevNow = Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f)) * Mathf.Rad2Deg;
            // Levels the wings first when nearly inverted or the heading is undefined.
            if (transform.up.y < 0.3f || fwd.sqrMagnitude < 0.01f) { sx = Mathf.Clamp(-rollNow / 25f, -1f, 1f); sy = 0f; rudder = 0f; return; }
            Vector3 toTarget = targetPos - p; toTarget.y = 0;
            float headingErr = toTarget.sqrMagnitude < 1f ? 0f : Vector3.SignedAngle(fwd, toTarget, Vector3.up);   // positive = target is to the right
            // Bank is limited to 35° on a bomb run to keep the release platform steady.
            float targetRoll = Mathf.Clamp(headingErr * 0.8f, -35f, 35f);
            sx = Mathf.Clamp((targetRoll - rollNow) / 25f, -1f, 1f);
            rudder = Mathf.Clamp(headingErr / 15f, -1f, 1f);
            // Climb angle is 0.12° per metre of height error, clamped to −18..12°. At 240 m above
            // the target it asks for −12°.
            float wantAlt = 140f, altErr = p.y - targetPos.y, wantElev = Mathf.Clamp((wantAlt - altErr) * 0.12f, -18f, 12f);   // hold about 140 m above the target
            sy = Mathf.Clamp((wantElev - elevNow) / 12f, -1f, 1f) + Mathf.Abs(Mathf.Sin(rollNow * Mathf.Deg2Rad)) * 0.25f;
            sy = Mathf.Clamp(sy, -1f, 1f);
        }

        // Bombing: drop on anything under the predicted impact point, or on the current ground target
        void TryBombs(Vector3 p)
        {
            // Reached only from Shoot, and only for bombers.
            bool chasingPlane = target != null && target.kind == TargetKind.Plane;
            if (bay != null && bay.bombs > 0 && Time.time - lastBomb > 1f)
            {
                float alt = p.y - BattleCatalog.TerrainHeight(p.x, p.z);
                if (alt > 25f && alt < 320f)
                {
                    // Free-fall time is √(2h/g). At h = 180 m and g = 9.81 that is about 6.06 s;
                    // at 60 m/s the bomb lands about 363 m ahead.
                    float fall = Mathf.Sqrt(2f * alt / -Physics.gravity.y);
                    Vector3 fwd = transform.forward; fwd.y = 0; fwd.Normalize();
                    Vector3 lead = p + fwd * (pc.speed * fall);
                    // Opportunistic release: any enemy tank or gun within 50 m of the predicted
                    // impact point.
                    if (Damageable.Nearest(owner.team, lead, 50f, Damageable.Mask(TargetKind.Tank, TargetKind.Gun)) != null)
                        if (bay.Drop()) lastBomb = Time.time;
                }
            }
            if (!haveAim || target == null) return;
            if (!chasingPlane && bay != null && bay.bombs > 0 && Time.time - lastBomb > 1f)
            {
                // Uses height above the target itself, not above the terrain under the plane.
                float drop = p.y - target.transform.position.y;
                if (drop > 12f && drop < 320f)
                {
                    float fall = Mathf.Sqrt(2f * drop / -Physics.gravity.y);
                    float reach = pc.speed * fall;    // forward travel of the bomb while falling
                    Vector3 off = target.transform.position - p; off.y = 0;
                    Vector3 fwd = transform.forward; fwd.y = 0; fwd.Normalize();
                    // Because fwd is a unit horizontal vector, ahead is the distance along track
                    // and side is the signed cross-track offset.
                    float ahead = Vector3.Dot(off, fwd), side = Vector3.Cross(fwd, off).y;
                    // Releases when the impact point falls within 42 m along track and 34 m across
                    // of the target.
                    if (Mathf.Abs(ahead - reach) < 42f && Mathf.Abs(side) < 34f && bay.Drop()) lastBomb = Time.time;
                }
            }
        }

        /// <summary>
        /// Written by Update each frame a plane is chased, before Shoot and Steer read them.
        /// </summary>
        Vector3 gunAim, interceptPoint;
        void Shoot(bool air, Vector3 p)
        {
            // Firing is cleared every frame and set again only when this frame's conditions pass.
            guns.firing = false;
            guns.assistTarget = target;
            // Aim assist strength: 0.93 for aggressive pilots, otherwise 0.75 against planes and
            // 0.85 against ground targets.
            guns.assist = aggressive ? 0.93f : air ? 0.75f : 0.85f;
            // Bombers never fire these guns; they only bomb.
            if (bomber) { TryBombs(p); return; }
            // Level bombing: release when a ground unit is under the predicted impact point
            if (bay != null && bay.bombs > 0 && Time.time - lastBomb > 1f)
            {
                float alt = p.y - BattleCatalog.TerrainHeight(p.x, p.z);
                if (alt > 25f && alt < 320f)
                {
                    float fall = Mathf.Sqrt(2f * alt / -Physics.gravity.y);
                    Vector3 fwd = transform.forward; fwd.y = 0; fwd.Normalize();
                    Vector3 lead = p + fwd * (pc.speed * fall);
                    if (Damageable.Nearest(owner.team, lead, 50f, Damageable.Mask(TargetKind.Tank, TargetKind.Gun)) != null)
                        if (bay.Drop()) lastBomb = Time.time;
                }
            }
            if (!haveAim) return;
            // Against planes, aims at the lead point from Update; against ground units, 1.5 m
            // above the target's origin.
            Vector3 off = (air ? gunAim : target.transform.position + Vector3.up * 1.5f) - p;
            float dist = off.magnitude;
            float angle = Vector3.Angle(transform.forward, off);
            // A 10 m (air) or 8 m (ground) half-size at 300 m gives about 1.9°, clamped to
            // 1.5–6.5°.
            float limit = Mathf.Clamp(Mathf.Atan2(air ? 10f : 8f, Mathf.Max(dist, 40f)) * Mathf.Rad2Deg, 1.5f, 6.5f);   // fire when the target subtends a few degrees around the nose
            // Gun range: 540 m for aggressive pilots, 400 m for attackers, otherwise 420 m against
            // planes and 460 m against ground targets.
            float gunRange = aggressive ? 540f : attacker ? 400f : air ? 420f : 460f;
            if (dist < gunRange && angle < limit)
            {
                guns.firing = true;
            }

            // A targeted release against the ground target, using the same 42 by 34 m window as
            // bombers.
            if (!air && haveAim && bay != null && bay.bombs > 0 && Time.time - lastBomb > 1f)
            {
                float drop = p.y - target.transform.position.y;
                if (drop > 12f && drop < 320f)
                {
                    float fall = Mathf.Sqrt(2f * drop / -Physics.gravity.y);
                    float reach = pc.speed * fall;
                    Vector3 off2 = target.transform.position - p; off2.y = 0;
                    Vector3 fwd = transform.forward; fwd.y = 0; fwd.Normalize();
                    float ahead = Vector3.Dot(off2, fwd), side = Vector3.Cross(fwd, off2).y;
                    if (Mathf.Abs(ahead - reach) < 42f && Mathf.Abs(side) < 34f && bay.Drop())
                        lastBomb = Time.time;
                }
            }
        }
    }
}
