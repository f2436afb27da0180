/*
 * Moves and fights for ground units each frame. Every 0.4–0.7s a unit picks a target, a hunt goal
 * and a nearby threat. Update then takes the first branch that applies: back away from a close
 * threat; fire and hold, optionally moving to cover and spreading from teammates; chase the hunt
 * goal; or march toward the enemy trench. Steering is layered: a wanted direction is bent by
 * ObstacleMap.Steer, then by AvoidBodies against the shared static lists of bodies and blockers.
 * DriveToward then turns it into a new position that is snapped to terrain height.
 */
using System.Collections.Generic;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    // Marching + sighting logic shared by everyone who walks or wheels: a soldier
    // carries one (no turn rate, holds while firing) and a tank inherits it (turret
    // slew, keeps advancing onto the target). Subclasses supply who counts as a
    // target for them and how they fire.
    public abstract class GroundUnit : MonoBehaviour
    {
        public Team team;                                    // set on spawn
        public float keepAway;                               // held off enemy soldiers and tanks
        public bool hunt;                                    // when nothing is in range, head for the nearest live
                                                             // enemy soldier, tank or gun anywhere on the map
                                                             // instead of marching to the line
        public float speed = 5f;
        public float range = 60f;
        public float fireInterval = 1f;
        public float stopShortOfEnemy = 40f;
        /// <summary>
        /// Static, so every unit shares it. Only units whose BodyRadius is above zero enter it:
        /// OnEnable adds them and OnDisable removes them.
        /// </summary>
        static readonly List<GroundUnit> bodies = new List<GroundUnit>();   // everyone who walks, for separation/blocking
        struct Blocker { public Transform t; public float radius; public Damageable alive; }   // tanks, AA, guns, bunkers — a tank can't walk through any of them
        /// <summary>
        /// Filled by AddBlocker. Entries whose transform has been destroyed are removed only by
        /// AvoidBodies; AvoidAll and PushOut just skip them.
        /// </summary>
        static readonly List<Blocker> blockers = new List<Blocker>();
        /// <summary>
        /// Read once, when the class is first used, from the process arguments.
        /// </summary>
        static readonly bool NoKeepAway = NetSession.HasArg("-nokeepaway");   // switches the keep-away fall-back off
        Damageable huntT;                                    // nearest live enemy while hunting
        protected Owner owner;
        protected Damageable dmg;
        protected Damageable target;
        float retarget;
        float nextFire;
        float nextCoverLook;
        Vector3 wander;
        Vector3 coverSpot;
        bool hasCover;
        float nextSep;
        Vector3 sepVec;
        Damageable threat;                                   // nearest enemy soldier (or tank) while keep-away drives the fall-back

        /// <summary>
        /// Kind mask handed to Damageable.Nearest by the default PickTarget.
        /// </summary>
        protected abstract int TargetMask { get; }
        protected abstract void Fire(Damageable t);
        // cover search knobs; 0 search radius = no cover seeking
        protected virtual float CoverSearch { get { return 0f; } }
        protected virtual bool CoverBigOnly { get { return false; } }
        protected virtual float CoverMinRadius { get { return 0.7f; } }
        protected virtual float Clearance { get { return 1f; } }   // AvoidBodies' keep-out off every blocker

        protected virtual float BodyRadius { get { return 0f; } }   // 0 = body doesn't push others
        protected virtual float SpreadRadius { get { return 0f; } } // 0 = no group spreading

        /// <summary>
        /// Sums a push away from each live same-team soldier within SpreadRadius, weighted by
        /// closeness. E.g. with SpreadRadius 6, a teammate 3m away adds a unit vector scaled by 1 -
        /// 3/6 = 0.5. The sum is recomputed at most every 0.25–0.35s; otherwise the cached vector
        /// is returned.
        /// </summary>
        Vector3 Separation()
        {
            if (Time.time >= nextSep)
            {
                // The random extra spreads different units' recomputes over different frames.
                nextSep = Time.time + 0.25f + Random.value * 0.1f;
                sepVec = Vector3.zero;
                var all = Damageable.All;
                Vector3 me = transform.position;
                float r = SpreadRadius;
                for (int i = 0; i < all.Count; i++)
                {
                    var d = all[i];
                    if (d == dmg || d.Dead || d.kind != TargetKind.Soldier || d.team != team) continue;
                    Vector3 to = me - d.transform.position;
                    to.y = 0f;
                    float sq = to.sqrMagnitude;
                    // Teammates outside the radius add nothing, nor do ones standing exactly on
                    // us, which give no usable direction. With SpreadRadius 0 every teammate is
                    // skipped.
                    if (sq >= r * r || sq < 0.0001f) continue;
                    float m = Mathf.Sqrt(sq);
                    sepVec += (to / m) * (1f - m / r);
                }
            }
            return sepVec;
        }

        // Wheels (tanks): keep closing the distance while the hull turns toward where
        // it's going. Feet (soldiers) keep TurnRate 0: face, then step.
        protected virtual float TurnRate { get { return 0f; } }
        /// <summary>
        /// Returns the next position without writing it; callers set the height and assign
        /// transform.position. With a turn rate, the hull rotates at most TurnRate degrees per
        /// second, and speed scales with how far the hull still points off the wanted heading.
        /// </summary>
        protected Vector3 DriveToward(Vector3 pos, Vector3 dir, float dt)
        {
            // Feet: turn smoothly toward the direction and step the full distance, with no
            // PushOut.
            if (TurnRate <= 0f) { Face(pos + dir * 10f, 4f, dt); return pos + dir * speed * dt; }
            dir.y = 0f;
            // A zero horizontal direction means stand still.
            if (dir.sqrMagnitude < 0.0001f) return pos;
            var want = Quaternion.LookRotation(dir.normalized);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, want, TurnRate * dt);
            float off = Quaternion.Angle(transform.rotation, want);
            Vector3 fwd = transform.forward; fwd.y = 0f; fwd.Normalize();
            // E.g. 25 degrees off moves at half speed; at 50 degrees or more the unit only turns
            // in place.
            Vector3 next = pos + fwd * speed * Mathf.Clamp01(1f - off / 50f) * dt;   // no reverse, no stops — slow down, never back up
            // Keeps the new position from overlapping other bodies and blockers.
            PushOut(ref next, BodyRadius, transform);
            return next;
        }

        void OnEnable() { if (BodyRadius > 0f) bodies.Add(this); }
        void OnDisable() { bodies.Remove(this); }

        // Any tank/AA/gun or bunker can stop another one by being directly ahead;
        // the collider/radius already represent the turret or guns.
        public static void AddBlocker(Transform t, float radius, Damageable alive = null)
        {
            // Null transforms are ignored. alive may be null, in which case the blocker counts for
            // as long as its transform exists.
            if (t != null) blockers.Add(new Blocker { t = t, radius = radius, alive = alive });
        }

        /// <summary>
        /// Static counterpart of AvoidBodies for callers outside this class. It bends dir away from
        /// bodies and blockers lying within lookAhead ahead, using the caller's clearance, and
        /// returns dir unchanged when nothing is in the way.
        /// </summary>
        public static Vector3 AvoidAll(Vector3 p, Vector3 dir, float lookAhead, float clearance, Transform self)
        {
            Vector3 push = Vector3.zero;
            for (int pass = 0; pass < 2; pass++)
            {
                int n = pass == 0 ? bodies.Count : blockers.Count;
                for (int i = 0; i < n; i++)
                {
                    Transform ot; float radius; Vector3 to;
                    if (pass == 0)
                    {
                        var unit = bodies[i];
                        if (unit == null || unit.dmg == null || unit.dmg.Dead) continue;
                        ot = unit.transform; radius = unit.BodyRadius;
                    }
                    else
                    {
                        var b = blockers[i];
                        if (b.t == null || (b.alive != null && b.alive.Dead)) continue;
                        ot = b.t; radius = b.radius;
                    }
                    if (ot == self) continue;
                    to = ot.position - p;
                    to.y = 0f;
                    float along = Vector3.Dot(to, dir);
                    // Only things inside the corridor from just behind p to lookAhead ahead,
                    // widened by their radius, count.
                    if (along < -radius || along > lookAhead + radius) continue;
                    Vector3 lateral = to - dir * along;
                    float d = lateral.magnitude;
                    float keep = radius + clearance;
                    if (d >= keep) continue;
                    // Something dead centre ahead has no lateral side, so the unit sidesteps along
                    // a fixed perpendicular.
                    Vector3 away = d > 0.01f ? -lateral / d : Vector3.Cross(Vector3.up, dir);
                    // The push grows linearly as the lateral gap shrinks. Radius 3 and clearance 1
                    // give keep 4, so a body 2m off the line pushes with weight (4 - 2) / 4 = 0.5.
                    push += away * ((keep - d) / keep);
                }
            }
            if (push == Vector3.zero) return dir;
            // E.g. dir forward with a 0.5 sideways push gives forward plus 0.8 sideways,
            // normalized.
            Vector3 steer = dir + push * 1.6f;
            steer.y = 0f;
            return steer.sqrMagnitude > 0.0001f ? steer.normalized : dir;
        }

        /// <summary>
        /// Moves pos straight out of each body and blocker it overlaps, one at a time in list
        /// order. A later shove can therefore push it back into an earlier one.
        /// </summary>
        public static void PushOut(ref Vector3 pos, float myRadius, Transform self)
        {
            for (int pass = 0; pass < 2; pass++)
            {
                int n = pass == 0 ? bodies.Count : blockers.Count;
                for (int i = 0; i < n; i++)
                {
                    Transform ot; float theirRadius; Vector3 rel;
                    if (pass == 0)
                    {
                        var unit = bodies[i];
                        if (unit == null || unit.dmg == null || unit.dmg.Dead) continue;
                        ot = unit.transform; theirRadius = unit.BodyRadius;
                    }
                    else
                    {
                        var b = blockers[i];
                        if (b.t == null || (b.alive != null && b.alive.Dead)) continue;
                        ot = b.t; theirRadius = b.radius;
                    }
                    if (ot == self) continue;
                    rel = pos - ot.position;
                    rel.y = 0f;
                    // Overlap is allowed down to 90% of the summed radii. E.g. radii 3 and 2 give
                    // minD 4.5, so at 3m apart pos moves 1.5m away.
                    float minD = (theirRadius + myRadius) * 0.9f;
                    float d = rel.magnitude;
                    if (d >= minD) continue;
                    // Exactly coincident centres are separated along +x.
                    Vector3 dir = d > 0.01f ? rel / d : Vector3.right;
                    pos += dir * (minD - d);
                }
            }
        }

        /// <summary>
        /// Instance version of AvoidAll that uses this unit's Clearance. It also prunes blockers
        /// whose transform is gone, which is why it walks that list backwards.
        /// </summary>
        Vector3 AvoidBodies(Vector3 p, Vector3 dir, float lookAhead)
        {
            Vector3 push = Vector3.zero;
            for (int i = blockers.Count - 1; i >= 0; i--)
            {
                var b = blockers[i];
                if (b.t == null) { blockers.RemoveAt(i); continue; }
                if (b.alive != null && b.alive.Dead) continue;
                Vector3 to = b.t.position - p;
                to.y = 0f;
                float along = Vector3.Dot(to, dir);
                if (along < -b.radius || along > lookAhead + b.radius) continue;
                Vector3 lateral = to - dir * along;
                float d = lateral.magnitude;
                float keep = b.radius + Clearance;
                if (d >= keep) continue;
                // The sign from GetInstanceID keeps each unit on the same sidestep side frame
                // after frame, and splits units between the two sides.
                Vector3 away = d > 0.01f ? -lateral / d : Vector3.Cross(Vector3.up, dir) * (GetInstanceID() % 2 == 0 ? 1f : -1f);
                push += away * ((keep - d) / keep);
            }
            for (int i = 0; i < bodies.Count; i++)
            {
                var b = bodies[i];
                if (b == this || b.dmg == null || b.dmg.Dead) continue;
                Vector3 to = b.transform.position - p;
                to.y = 0f;
                float along = Vector3.Dot(to, dir);
                if (along < -b.BodyRadius || along > lookAhead + b.BodyRadius) continue;
                Vector3 lateral = to - dir * along;
                float d = lateral.magnitude;
                float keep = b.BodyRadius + Clearance;
                if (d >= keep) continue;
                Vector3 away = d > 0.01f ? -lateral / d : Vector3.Cross(Vector3.up, dir) * (GetInstanceID() % 2 == 0 ? 1f : -1f);
                push += away * ((keep - d) / keep);
            }
            if (push == Vector3.zero) return dir;
            Vector3 steer = dir + push * 1.6f;
            steer.y = 0f;
            return steer.sqrMagnitude > 0.0001f ? steer.normalized : dir;
        }

        /// <summary>
        /// owner and dmg are set only here, and Update reads dmg first thing, so an override must
        /// call base.
        /// </summary>
        protected virtual void Awake()
        {
            owner = GetComponent<Owner>();
            dmg = GetComponent<Damageable>();
            // Random starting timers stagger retargeting and first shots across units spawned
            // together.
            retarget = Random.value;
            nextFire = Time.time + Random.value;
        }

        // Keep-away fall-back: an enemy soldier or tank closing inside keepAway makes us back
        // away from him, steering toward our own side, for as long as he keeps coming — but
        // not more than 25m past our own trench line or far off the side of the field.
        protected bool FallingBack { get { return fallingBack; } }
        bool fallingBack;
        /// <summary>
        /// Returns true when it moved the unit this frame, in which case Update does nothing else.
        /// fallingBack gives hysteresis: backing away starts only once the threat is within
        /// keepAway, and continues until he is more than keepAway + 35m away.
        /// </summary>
        bool FallBack(float dt)
        {
            if (threat == null || threat.Dead) { fallingBack = false; return false; }
            Vector3 p = transform.position;
            Vector3 d = p - threat.transform.position; d.y = 0f;
            float dist = d.magnitude;
            // well clear of him: stop backing away
            if (dist > keepAway + 35f) { fallingBack = false; return false; }
            if (!fallingBack && dist > keepAway) return false;
            var cat = BattleCatalog.I;
            if (cat == null) return false;
            // s points toward our own side along z. Allies advance toward +z, so they retreat
            // toward -z.
            float s = team == Team.Allies ? -1f : 1f;
            // E.g. Allies with their trench at z = -100 stop falling back at z = -126, where (-126
            // + 100) * -1 = 26 > 25.
            if ((p.z - cat.TrenchZ(team)) * s > 25f || Mathf.Abs(p.x) > cat.fieldHalfWidth + 40f) { fallingBack = false; return false; }
            fallingBack = true;
            hasCover = false;                      // backing away: drop the cover spot
            // Straight away from the threat, plus 0.7 of a unit toward our own side.
            Vector3 dir = (d / Mathf.Max(0.01f, dist) + new Vector3(0f, 0f, s) * 0.7f).normalized;
            // The look-ahead grows with speed: 6 + 5 * 1.5 = 13.5m at the default speed.
            dir = AvoidBodies(p, ObstacleMap.Steer(p, dir, 6f + speed * 1.5f, Clearance), 6f + speed * 1.5f);
            p = DriveToward(p, dir, dt);
            p.y = BattleCatalog.TerrainHeight(p.x, p.z);
            transform.position = p;
            return true;
        }

        /// <summary>
        /// Default: the nearest enemy of the TargetMask kinds within range.
        /// </summary>
        protected virtual Damageable PickTarget()
        {
            return Damageable.Nearest(team, transform.position, range, TargetMask);
        }

        protected virtual void Update()
        {
            // A dead unit, or any unit once the round is over, freezes in place.
            if (dmg.Dead || MatchManager.RoundOver) return;
            float dt = Time.deltaTime;
            retarget -= dt;
            if (retarget <= 0f)
            {
                // Everything in this block is refreshed only on the timer, so target, huntT and
                // threat can die in between; the code below tests Dead before using them.
                retarget = 0.4f + Random.value * 0.3f;
                target = PickTarget();
                // while hunting, skip targets a building stands in front of
                const float MuzzleH = 3.3f;
                // Line of sight is tested from 3.3m up to the target's aim point.
                if (target != null && hunt && CityGrid.Blocked(transform.position + Vector3.up * MuzzleH, AimPoint(target))) target = null;
                // The hunt goal is searched for within 4000m.
                if (hunt) huntT = Damageable.Nearest(team, transform.position, 4000f, Damageable.Mask(TargetKind.Soldier, TargetKind.Tank, TargetKind.Gun));
                wander = new Vector3(Random.Range(-1f, 1f), 0f, 0f) * 0.3f;
                // the keep-away reads soldier and tank kinds only
                if (keepAway > 0f) threat = Damageable.Nearest(team, transform.position, keepAway + 40f, Damageable.Mask(TargetKind.Soldier, TargetKind.Tank));
            }
            // A unit with speed 0 never falls back. Falling back takes the whole frame, with no
            // firing or other movement.
            if (keepAway > 0f && speed > 0f && !NoKeepAway && FallBack(dt)) return;

            // A wheeled unit fires as it rolls at soldiers, and at anything else beyond 120m;
            // closer non-soldier targets get a full stop.
            bool fireOnMove = false;
            if (target != null && !target.Dead && TurnRate > 0f && speed > 0f)
            {
                // E.g. a gun 100m away gets a full stop, while the same gun at 130m is fired at on
                // the move.
                fireOnMove = target.kind == TargetKind.Soldier ||
                    (target.transform.position - transform.position).sqrMagnitude >= 120f * 120f;
                if (fireOnMove && Time.time >= nextFire)
                {
                    nextFire = Time.time + fireInterval * Random.Range(0.8f, 1.25f);
                    Fire(target);
                }
            }
            // Reached by every unit that doesn't fire on the move, including all with TurnRate 0,
            // so soldiers halt to face and shoot. A wheeled unit firing on the move skips this and
            // keeps hunting or marching below.
            if (target != null && !target.Dead && !fireOnMove)
            {
                Face(target.transform.position, 6f, dt);
                if (Time.time >= nextFire)
                {
                    nextFire = Time.time + fireInterval * Random.Range(0.8f, 1.25f);
                    Fire(target);
                }
                // Cover is sought only by units that can move and define a search radius.
                if (CoverSearch > 0f && speed > 0f)
                {
                    if (Time.time >= nextCoverLook)
                    {
                        nextCoverLook = Time.time + 1.5f + Random.value;
                        Vector3 here = transform.position;
                        // don't re-look while we're still at the spot we already have
                        if (!(hasCover && (coverSpot - here).sqrMagnitude < 1.5f * 1.5f))
                        {
                            // If no spot is found, hasCover becomes false and the unit stays put
                            // while shooting.
                            hasCover = ObstacleMap.FindCover(here, target.transform.position, CoverSearch, range, CoverBigOnly, CoverMinRadius, out coverSpot);
                            if (hasCover && keepAway > 0f && !NoKeepAway)
                            {
                                // keep-away units refuse cover that takes them inside keepAway + 20m
                                // of the target or noticeably closer to it
                                Vector3 th = target.transform.position;
                                float curD = Vector3.Distance(here, th), newD = Vector3.Distance(coverSpot, th);
                                // E.g. with keepAway 30, a spot 45m from the target is refused,
                                // and so is one at 60m when we now stand at 66m.
                                if (newD < keepAway + 20f || newD < curD - 4f) hasCover = false;
                            }
                            if (hasCover && SpreadRadius > 0f)
                            {
                                // scatter the spot by a few metres so a group doesn't clump at one point
                                Vector2 o = Random.insideUnitCircle.normalized * Random.Range(3f, 9f);
                                coverSpot += new Vector3(o.x, 0f, o.y);
                            }
                        }
                    }
                    if (hasCover)
                    {
                        Vector3 p = transform.position;
                        Vector3 to = coverSpot - p;
                        to.y = 0f;
                        // Within 1.5m of the spot counts as arrived.
                        if (to.sqrMagnitude > 1.5f * 1.5f)
                        {
                            // A fixed 12m look-ahead is used here instead of the speed-based one.
                            Vector3 dir = AvoidBodies(p, ObstacleMap.Steer(p, to.normalized, 12f, Clearance), 12f);
                            p = DriveToward(p, dir, dt);
                            p.y = BattleCatalog.TerrainHeight(p.x, p.z);
                            transform.position = p;
                        }
                    }
                }
                if (SpreadRadius > 0f)
                {
                    Vector3 sep = Separation();
                    // Being in cover raises the bar, so a unit leaves its spot only for a stronger
                    // crowding push.
                    if (sep.sqrMagnitude > (hasCover ? 0.3f : 0.04f))
                    {
                        // drift away from crowded teammates when the way is open
                        Vector3 p = transform.position + sep.normalized * 4.5f * dt;
                        p.y = BattleCatalog.TerrainHeight(p.x, p.z);
                        // Drifts only if the obstacle steer leaves the direction almost unchanged
                        // (under about 26 degrees off); otherwise the unit stays where it is.
                        if (Vector3.Dot(ObstacleMap.Steer(transform.position, sep.normalized, 3f, Clearance), sep.normalized) > 0.9f) transform.position = p;
                    }
                }
                // While engaging, the unit never hunts or marches.
                return;
            }
            else
            {
                // no target to fight: give up on the cover spot
                hasCover = false;
            }
            // Reached when there is no live target or the unit fired on the move.
            if (hunt && huntT != null && !huntT.Dead)
            {
                Vector3 p = transform.position;
                Vector3 to = huntT.transform.position - p;
                to.y = 0f;
                if (to.sqrMagnitude > 5f * 5f)
                {
                    Vector3 dir = to.normalized;
                    // Uses the city grid's route when it gives one; otherwise heads straight at
                    // the enemy.
                    if (CityGrid.Steer(p, huntT.transform.position, out var g, false) && g != Vector3.zero) dir = g;
                    dir = AvoidBodies(p, ObstacleMap.Steer(p, dir, 6f + speed * 1.5f, Clearance), 6f + speed * 1.5f);
                    p = DriveToward(p, dir, dt);
                    // Keeps the position out of city-grid buildings after the move.
                    CityGrid.PushOut(ref p, 0.9f, dir, speed * dt);
                }
                // Within 5m of the hunt goal the unit stands still, only following the ground
                // height.
                p.y = BattleCatalog.TerrainHeight(p.x, p.z);
                transform.position = p;
                return;
            }
            // The marching goal lies stopShortOfEnemy metres before the enemy trench, on our side.
            // E.g. Allies facing a trench at z = 200 with the default 40 stop at z = 160.
            float goalZ = BattleCatalog.I.TrenchZ(TeamInfo.Opposite(team)) + (team == Team.Allies ? -1f : 1f) * stopShortOfEnemy;
            Vector3 pos = transform.position;
            // Past the goal the unit holds position; a team other than these two never marches.
            if ((team == Team.Allies && pos.z < goalZ) || (team == Team.Central && pos.z > goalZ))
            {
                Vector3 dir = new Vector3(wander.x, 0f, team == Team.Allies ? 1f : -1f).normalized;
                if (SpreadRadius > 0f)
                {
                    Vector3 sep = Separation();
                    if (sep.sqrMagnitude > 0.02f * 0.02f)
                    {
                        // Separation is weighted 2.6 times against the unit-length marching
                        // direction, so crowding can turn a column noticeably sideways.
                        dir += sep * 2.6f;
                        dir.y = 0f;
                        dir.Normalize();
                    }
                }
                dir = AvoidBodies(pos, ObstacleMap.Steer(pos, dir, 6f + speed * 1.5f, Clearance), 6f + speed * 1.5f);
                pos = DriveToward(pos, dir, dt);
            }
            // Height is always taken from the terrain, so units stay on the ground even when they
            // don't move.
            pos.y = BattleCatalog.TerrainHeight(pos.x, pos.z);
            transform.position = pos;
        }

        /// <summary>
        /// Turns about the vertical only. The blend factor 1 - exp(-turn * dt) makes turn speed
        /// independent of frame rate: e.g. turn 6 at 60 fps closes about 10% of the gap per frame.
        /// </summary>
        protected void Face(Vector3 worldPoint, float turn, float dt)
        {
            Vector3 dir = worldPoint - transform.position;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.01f) return;
            var want = Quaternion.LookRotation(dir);
            transform.rotation = Quaternion.Slerp(transform.rotation, want, 1f - Mathf.Exp(-turn * dt));
        }

        /// <summary>
        /// Falls back to 1m above the root when the target has no collider.
        /// </summary>
        protected Vector3 AimPoint(Damageable t)
        {
            var col = t.GetComponent<Collider>();
            return col != null ? col.bounds.center : t.transform.position + Vector3.up;
        }
    }
}
