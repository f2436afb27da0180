/*
 * Creates transport vehicles and drives them. TransportFactory.Build makes a wreckable vehicle
 * from a catalog prefab through UnitFactory.Make, flags it as a troop carrier when it is a truck
 * or halftrack, and seats a driver and, on halftracks, four passengers, all placed from the
 * vehicle's box collider. After Init has set its route, TransportBot moves a point along a road in
 * z each frame and steers the body after it in Place. Contact with an enemy tank stops the
 * advance, shifts the vehicle off the road and, for troop carriers, unloads soldiers through
 * ArmySpawner. Non-carriers fire gun bursts, while carriers let the driver shoot.
 */
using UnityEngine;
using WWFlyers;

namespace WWFlyers
{
    /// <summary>
    /// Lorry / halftrack built from a catalog prefab, with a seated driver and, on halftracks,
    /// seated passengers. Destroyed = wreck.
    /// </summary>
    public static class TransportFactory
    {
        /// <summary>
        /// Scale passed to UnitFactory.Make for every transport.
        /// </summary>
        public const float Scale = 2.4f;

        public static GameObject Build(Team team, int key, Vector3 pos, Quaternion rot)
        {
            BattleCatalog bc = BattleCatalog.I;
            bool allies = team == Team.Allies;
            // Null when there is no catalog or it has no prefab for this team and key, in which
            // case Build returns null.
            GameObject prefab = bc != null ? bc.TransportFor(team, key) : null;
            if (prefab == null)
            {
                return null;
            }

            // No team tint, but wreckable, so the vehicle records its art for a later wreck.
            GameObject go = UnitFactory.Make(prefab, (allies ? bc.AlliesLabel : bc.CentralLabel) + " Transport", Scale, 0f, pos, rot, Team.None, true);
            // The name check ignores case; only trucks and halftracks count as troop carriers.
            bool big = prefab.name.IndexOf("Truck", System.StringComparison.OrdinalIgnoreCase) >= 0
                    || prefab.name.IndexOf("Halftrack", System.StringComparison.OrdinalIgnoreCase) >= 0;
            // TransportBot.Init reads this flag to choose between pistol and gun, and to decide
            // whether to unload.
            go.AddComponent<TransportMark>().troops = big;
            // Every transport gets a driver; only halftracks get passengers.
            AddDriver(go, team, big, bc);
            if (prefab.name.IndexOf("Halftrack", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                AddPassengers(go, team, bc);
            }
            return go;
        }

        private static void AddPassengers(GameObject vehicle, Team team, BattleCatalog bc)
        {
            GameObject prefab = team == Team.Allies ? bc.alliesSoldier : bc.centralSoldier;
            // Seats are laid out from the vehicle's root box, which UnitFactory.Make sized to the
            // art.
            BoxCollider box = vehicle.GetComponent<BoxCollider>();
            TransportMark mark = vehicle.GetComponent<TransportMark>();
            if (prefab == null || box == null || mark == null)
            {
                return;
            }
            // Four seated men on the open box, in two rows.
            float length = box.size.z;
            float width = box.size.x;
            float height = box.size.y;
            // Bottom face of the box; since Make grounded the art, this is about local y 0.
            float floorY = box.center.y - height * 0.5f;
            for (int i = 0; i < 4; i++)
            {
                // Each passenger is a full soldier build tinted for the team, made at the origin
                // and parented afterwards.
                GameObject man = UnitFactory.Make(prefab, "Passenger", bc.unitScale, bc.soldierYaw, Vector3.zero, Quaternion.identity, team, false);
                // Removes the passenger's own colliders so they add no hit volumes on top of the
                // vehicle's.
                foreach (Collider c in man.GetComponentsInChildren<Collider>())
                {
                    Object.Destroy(c);
                }
                man.AddComponent<SoldierAnim>().seated = true;
                // worldPositionStays is false, so the local values set below are used directly.
                man.transform.SetParent(vehicle.transform, false);
                // Even indices sit on the left and odd ones on the right, at 20% of the width from
                // the centre.
                float side = (i % 2 == 0 ? -1f : 1f) * width * 0.2f;
                // Integer i / 2 puts men 0 and 1 in row 0 and men 2 and 3 in row 1. Example,
                // length 10 and width 4: man 0 sits at x -0.8 and 0.2 behind the centre; man 3 at
                // x +0.8 and 1.9 behind.
                float rowZ = length * (0.02f + 0.17f * (i / 2));
                man.transform.localPosition = new Vector3(box.center.x + side, floorY + height * 0.28f, box.center.z - rowZ);
                man.transform.localRotation = Quaternion.identity;   // suit inherits the wagon's heading
                // Listed so Unload can replace them one at a time, newest first.
                mark.passengers.Add(man);
            }
        }

        /// <summary>A force member in the driver's seat, so the wagon reads as vehicle-with-crew.</summary>
        private static void AddDriver(GameObject vehicle, Team team, bool big, BattleCatalog bc)
        {
            GameObject prefab = team == Team.Allies ? bc.alliesSoldier : bc.centralSoldier;
            if (prefab == null)
            {
                return;
            }

            // Named Driver, which TransportBot.Init looks up with transform.Find.
            GameObject p = UnitFactory.Make(prefab, "Driver", bc.unitScale, bc.soldierYaw, Vector3.zero, Quaternion.identity, team, false);
            foreach (Collider c in p.GetComponentsInChildren<Collider>())
            {
                Object.Destroy(c);
            }
            p.AddComponent<SoldierAnim>().seated = true;
            // Parented even when no box is found, in which case the driver stays at the vehicle's
            // origin.
            p.transform.SetParent(vehicle.transform, false);

            BoxCollider box = vehicle.GetComponent<BoxCollider>();
            if (box == null)
            {
                return;
            }

            float length = box.size.z;
            float width = box.size.x;
            float height = box.size.y;
            float floorY = box.center.y - height * 0.5f;
            // Left of centre by 20% of the width; trucks and halftracks seat the driver higher
            // (28% against 20% of height) and further forward (27% against 6% of length). Example,
            // length 10: a truck driver sits 2.7 ahead of the centre.
            p.transform.localPosition = new Vector3(box.center.x - width * 0.2f, floorY + height * (big ? 0.28f : 0.2f), box.center.z + length * (big ? 0.27f : 0.06f));
            p.transform.localRotation = Quaternion.identity;   // rides the wagon's heading
        }
    }

    public class TransportBot : MonoBehaviour
    {
        /// <summary>
        /// Road speed in units per second; it also caps how fast the body chases the road point.
        /// </summary>
        public float speed = 11f;
        /// <summary>Logistics traffic: drive back and forth on your own road instead of once across to the enemy trench.</summary>
        public const float TrafficSouthZ = -520f;
        public const float TrafficNorthZ = 560f;
        private Team team;
        private ArmySpawner army;
        private Damageable dmg;
        /// <summary>
        /// Z positions to drive to in order; leg indexes the current one, and once leg passes the
        /// last one the vehicle is destroyed.
        /// </summary>
        private float[] stops;
        private int leg;
        /// <summary>
        /// Position along the road in world z; x comes from BattleRoad.X for the road index.
        /// </summary>
        private float z;
        /// <summary>
        /// Travel direction along z, +1 or -1; it also decides which side of the road centre the
        /// vehicle keeps.
        /// </summary>
        private float dirSign;
        private float turning;
        private float waitUntil;
        private float nextDrop;
        private int toDrop;
        private bool waiting;
        private bool traffic;
        private bool troops;
        private const float EngageRange = 230f;
        private bool engaged;
        private bool unloaded;
        private Damageable foe;
        /// <summary>
        /// Current sideways offset from the road, set to lateralGoal each frame.
        /// </summary>
        private float lateral;
        private float lateralGoal;
        private float nextLook;
        private float lastSeen;
        private Damageable gunTarget;
        private int burstLeft;
        private float nextRound;
        private float nextBurst;
        private float nextPistol;
        private int road;
        private Transform driver;
        /// <summary>
        /// Body position on the ground plane, which chases the road point.
        /// </summary>
        private Vector3 cur;
        /// <summary>
        /// Body yaw in degrees, turned at no more than TurnRate.
        /// </summary>
        private float heading;
        /// <summary>
        /// False until the first Place, which snaps cur and heading instead of steering.
        /// </summary>
        private bool placed;
        /// <summary>
        /// Degrees of yaw per second.
        /// </summary>
        private const float TurnRate = 55f;

        /// <summary>
        /// Until this runs, stops is null and Update does nothing.
        /// </summary>
        public void Init(Team t, ArmySpawner a, bool trafficOnly = false, int roadIndex = 0)
        {
            traffic = trafficOnly;
            road = roadIndex;
            team = t;
            army = a;
            dmg = GetComponent<Damageable>();
            TransportMark mark = GetComponent<TransportMark>();
            troops = mark != null && mark.troops;
            // Random first delays, so several transports do not fire in step.
            nextBurst = Time.time + Random.Range(2f, 5f);
            nextPistol = Time.time + Random.Range(3f, 6f);
            driver = transform.Find("Driver");
            // Registers a blocker of radius 6 tied to this vehicle's Damageable.
            GroundUnit.AddBlocker(transform, 6f, dmg);

            // s is +1 for Allies and -1 for any other team.
            float s = t == Team.Allies ? 1f : -1f;
            float home = RoadScenery.InsideZ(t, false);
            float theirMouth = RoadScenery.MouthZ(TeamInfo.Opposite(t), false);
            // Overshoots a little into their trench.
            float across = theirMouth - s * 15f;
            // The route goes out to across and back home, after which the vehicle is destroyed; it
            // starts at home.
            stops = new[] { across, home };
            z = home;
            dirSign = s;
            leg = 0;

            if (traffic)
            {
                // Traffic takes road-scenery positions with the true flag and runs from the safety
                // point to startZ and back.
                float depotMouth = RoadScenery.MouthZ(TeamInfo.Opposite(t), true);
                float startZ = depotMouth - s * 15f;
                float safety = RoadScenery.InsideZ(t, true);
                stops = new[] { startZ, safety };
                z = safety;
                dirSign = s;
            }

            // The first Place snaps the body onto the road.
            Place();
        }

        /// <summary>How far the body still trails its spot on the road.</summary>
        private float Lag => (new Vector3(BattleRoad.X(road, z) - dirSign * CurveOffset + lateral, 0f, z) - cur).magnitude;
        /// <summary>
        /// Sideways offset from the road centre, toward the side given by -dirSign; Lag and Place
        /// both use it.
        /// </summary>
        private const float CurveOffset = 3.2f;

        private void Update()
        {
            // No movement or fire after death, before Init, or once the round is over.
            if (dmg == null || dmg.Dead || stops == null || MatchManager.RoundOver)
            {
                return;
            }
            float dt = Time.deltaTime;

            // Troop carriers use only the driver's pistol; other transports fire the gun.
            if (troops)
            {
                UpdatePistol();
            }
            else
            {
                UpdateGun();
            }
            LookForFoe();
            // No easing here: the offset jumps to its goal, and Place smooths the motion through
            // cur.
            lateral = lateralGoal;

            if (engaged)
            {
                // Contact: hold the road position and unload any troops one by one.
                if (toDrop > 0 && Time.time >= nextDrop)
                {
                    // Drops are 0.45 s apart, and each Unload call deploys one soldier.
                    nextDrop = Time.time + 0.45f;
                    toDrop--;
                    Unload();
                }
                // The road point is not advanced while engaged; Place only turns the body and
                // shifts it sideways.
                Place();
                return;
            }

            if (waiting)
            {
                if (toDrop > 0 && Time.time >= nextDrop)
                {
                    nextDrop = Time.time + 0.55f;
                    toDrop--;
                    Unload();
                }
                if (toDrop <= 0 && Time.time >= waitUntil)
                {
                    waiting = false;
                    leg++;
                }
                return;
            }

            // Past the last stop, the vehicle is removed.
            if (leg >= stops.Length)
            {
                Destroy(gameObject);
                return;
            }

            // Head toward the current stop.
            float sign = Mathf.Sign(stops[leg] - z);
            // The direction can flip at a stop, for example on reaching across and heading back
            // home.
            if (sign != dirSign)
            {
                dirSign = sign;
            }

            // If the body trails its road point by more than 5 units, for example after a turn or
            // a push, the point waits for it.
            if (Lag > 5f)
            {
                Place();
                return;   // let the body catch up before moving the road spot on
            }
            // Clamped to the remaining distance, so z lands exactly on the stop: at speed 11 and
            // 0.02 s per frame it moves 0.22, or less when the stop is nearer.
            float step = Mathf.Min(speed * dt, Mathf.Abs(stops[leg] - z));
            z += dirSign * step;
            Place();
            // Within 0.05 the stop counts as reached, and the next leg begins.
            if (Mathf.Abs(stops[leg] - z) < 0.05f)
            {
                leg++;
            }
        }

        private void LookForFoe()
        {
            // Scans at most every 0.5 s.
            if (Time.time < nextLook)
            {
                return;
            }
            nextLook = Time.time + 0.5f;
            // Only tanks trigger contact; carriers look out to 230 units, others to 330.
            Damageable found = Damageable.Nearest(team, transform.position, troops ? EngageRange : 330f, Damageable.Mask(TargetKind.Tank));
            // A gun vehicle that is already engaged keeps its last foe while that foe lives and
            // stays under 480 units away, even if the scan missed it.
            if (found == null && engaged && !troops && foe != null && !foe.Dead && (foe.transform.position - transform.position).sqrMagnitude < 480f * 480f)
            {
                found = foe;
            }
            if (found != null)
            {
                foe = found;
                lastSeen = Time.time;
                if (!engaged)
                {
                    engaged = true;
                    waiting = false;
                    turning = 0f;
                    // Moves 22 to 55 units to a random side of the road while engaged.
                    lateralGoal = (Random.value < 0.5f ? -1f : 1f) * Random.Range(22f, 55f);
                    if (troops && !unloaded)
                    {
                        unloaded = true;
                        // Integer Random.Range leaves out its maximum, so 4 to 6 soldiers are
                        // dropped, and the unloaded flag lets this happen only once per vehicle.
                        toDrop = Random.Range(4, 7);
                        nextDrop = Time.time + 0.3f;
                    }
                }
            }
            else if (engaged && Time.time - lastSeen > 3f)
            {
                // Contact ends only after 3 s with no sighting.
                engaged = false;
                foe = null;
                lateralGoal = 0f;   // back on the road
                // Lets the gun choose a new burst at once.
                nextBurst = Time.time;
                if (troops && unloaded)
                {
                    leg = stops.Length - 1;   // the escort has jumped out: the empty truck makes tracks for the rear
                }
            }
        }

        /// <summary>
        /// Steers the hull toward its spot on the road (facing the foe when engaged), turning at a limited
        /// rate, avoiding other units and pitching with the terrain.
        /// </summary>
        private void Place()
        {
            // Offset to the side opposite the travel direction, matching Lag.
            float curvX = dirSign * -CurveOffset;
            float x = BattleRoad.X(road, z) + curvX + lateral;
            // Road tangent, taken from the change in x over 4 units ahead in the travel direction.
            Vector3 tgt = new Vector3(BattleRoad.X(road, z + dirSign * 4f) - BattleRoad.X(road,z), 0f, dirSign * 4f).normalized;
            if (engaged && foe != null && !foe.Dead)
            {
                Vector3 aim = foe.transform.position - new Vector3(x, 0f, z);
                aim.y = 0f;
                // Facing the foe is skipped when it is within 1 unit horizontally, where the
                // direction is unstable.
                if (aim.sqrMagnitude > 1f)
                {
                    tgt = aim.normalized;
                }
            }
            Vector3 want = new Vector3(x, 0f, z);
            if (!placed)
            {
                // The first call snaps to the road point and the tangent heading.
                cur = want;
                heading = Mathf.Atan2(tgt.x, tgt.z) * Mathf.Rad2Deg;
                placed = true;
            }
            float dt = Time.deltaTime;
            Vector3 toGo = want - cur;
            toGo.y = 0f;
            float dist = toGo.magnitude;
            // Beyond 1.5 units the body drives toward the point with avoidance; closer in, it only
            // aligns with the target direction.
            Vector3 drive = dist > 1.5f ? toGo / dist : tgt;
            if (dist > 1.5f)
            {
                drive = GroundUnit.AvoidAll(cur, drive, 28f, 4f, transform);
            }
            float wantHeading = Mathf.Atan2(drive.x, drive.z) * Mathf.Rad2Deg;
            // Heading turns at most 55 degrees per second.
            heading = Mathf.MoveTowardsAngle(heading, wantHeading, TurnRate * dt);
            float lean = Mathf.Abs(Mathf.DeltaAngle(heading, wantHeading));
            if (dist > 0.01f)
            {
                // Speed falls with heading error: full at 0 degrees, half at 12.5, none at 25 or
                // more, so sharp turns happen in place; a step never passes the target.
                cur += toGo / dist * Mathf.Min(dist, speed * dt * Mathf.Clamp01(1f - lean / 25f));
            }
            // Pushes the body out of other units within 6 units.
            GroundUnit.PushOut(ref cur, 6f, transform);
            Vector3 facing = Quaternion.Euler(0f, heading, 0f) * Vector3.forward;
            Vector3 pos = new Vector3(cur.x, 0f, cur.z);
            Vector3 fwd = pos + facing * 3.5f;
            Vector3 aft = pos - facing * 3.5f;
            float gy = BattleCatalog.TerrainHeight(pos.x, pos.z);
            float fy = BattleCatalog.TerrainHeight(fwd.x, fwd.z);
            float ay = BattleCatalog.TerrainHeight(aft.x, aft.z);
            // The body sits at the ground height under its centre.
            pos.y = gy;
            // Pitch comes from the terrain 3.5 units ahead and behind. Example: a front 0.7 higher
            // than the back gives atan(0.7 / 7), about 5.7 degrees, applied as a negative x
            // rotation so the nose rises.
            float slope = Mathf.Atan2(fy - ay, 7f) * Mathf.Rad2Deg;
            transform.SetPositionAndRotation(pos, Quaternion.LookRotation(facing) * Quaternion.Euler(-slope, 0f, 0f));
        }

        /// <summary>Gun's run: seconds of brisk fire at the nearest mark, then quiet.</summary>
        private void UpdateGun()
        {
            // An active burst fires one round every 0.075 s until its rounds are spent.
            if (burstLeft > 0)
            {
                if (Time.time >= nextRound)
                {
                    nextRound = Time.time + 0.075f;
                    burstLeft--;
                    FireRound();
                }
                return;
            }
            if (Time.time < nextBurst)
            {
                return;
            }
            // The next burst decision comes in 0.8 to 1.8 s when engaged, or 1.6 to 4.2 s
            // otherwise.
            nextBurst = Time.time + (engaged ? Random.Range(0.8f, 1.8f) : Random.Range(1.6f, 4.2f));
            if (!engaged && Random.value < 0.45f)
            {
                return;
            }   // travelling guns often keep quiet
            Vector3 p = transform.position;
            // Planes are searched up to 420 units away and ground targets up to 280.
            Damageable plane = Damageable.Nearest(team, p, 420f, Damageable.Mask(TargetKind.Plane));
            Damageable ground = Damageable.Nearest(team, p, 280f, Damageable.Mask(TargetKind.Soldier, TargetKind.Tank, TargetKind.Gun));
            // Aircraft are preferred, otherwise the nearest ground target.
            gunTarget = plane != null && (ground == null || Random.value < 0.6f) ? plane : ground;
            // When engaged, the contact tank replaces the chosen target 70% of the time.
            if (engaged && foe != null && !foe.Dead && Random.value < 0.7f)
            {
                gunTarget = foe;
            }
            if (gunTarget != null)
            {
                // A burst starts only when a target was found, with 4 to 7 rounds because the
                // maximum is left out.
                burstLeft = Random.Range(4, 8);
            }
        }

        private void FireRound()
        {
            // A lost or dead target ends the burst early.
            if (gunTarget == null || gunTarget.Dead)
            {
                burstLeft = 0;
                return;
            }
            // The muzzle is 2.7 up and 1 ahead of the vehicle origin.
            Vector3 muzzle = transform.position + Vector3.up * 2.7f + transform.forward * 1.0f;
            Collider c = gunTarget.GetComponent<Collider>();
            // Aims at the collider's centre, or at one unit above the origin when there is no
            // collider.
            Vector3 point = c != null ? c.bounds.center : gunTarget.transform.position + Vector3.up;
            bool air = gunTarget.kind == TargetKind.Plane;
            if (air)
            {
                PlaneController plane = gunTarget.GetComponent<PlaneController>();
                if (plane != null)
                {
                    // Leads by the target's velocity times distance / 260: a plane 520 away is
                    // aimed at where it will be in 2 seconds.
                    point += plane.Velocity * (Vector3.Distance(muzzle, point) / 260f);
                }
            }
            // Random spread in degrees: ±5 against aircraft and ±3.2 against ground targets.
            float miss = air ? 5f : 3.2f;
            Quaternion q = Quaternion.LookRotation(point - muzzle) * Quaternion.Euler(Random.Range(-miss, miss), Random.Range(-miss, miss), 0f);
            Tracer.Fire(muzzle, q, GetComponent<Owner>(), 260f, 3.5f, Vector3.zero, 1.2f, 0.1f, true);
        }

        /// <summary>Troop carriers: the driver now and then takes a shot at someone close by.</summary>
        private void UpdatePistol()
        {
            // No shots while waiting.
            if (Time.time < nextPistol || waiting)
            {
                return;
            }
            // Checks every 2.2 to 4.8 s and skips 40% of the checks.
            nextPistol = Time.time + Random.Range(2.2f, 4.8f);
            if (Random.value < 0.4f)
            {
                return;
            }
            Vector3 p = transform.position;
            // Only soldiers or tanks within 70 units are targeted.
            Damageable near = Damageable.Nearest(team, p, 70f, Damageable.Mask(TargetKind.Soldier, TargetKind.Tank));
            if (near == null)
            {
                return;
            }
            // Fired from 1.3 above the driver, or above the vehicle when it has no Driver child.
            Vector3 from = (driver != null ? driver.position : p) + Vector3.up * 1.3f;
            Collider c = near.GetComponent<Collider>();
            Vector3 point = c != null ? c.bounds.center : near.transform.position + Vector3.up;
            Quaternion q = Quaternion.LookRotation(point - from) * Quaternion.Euler(Random.Range(-6f, 6f), Random.Range(-6f, 6f), 0f);
            Tracer.Fire(from, q, GetComponent<Owner>(), 200f, 2.5f, Vector3.zero, 0.6f, 0.06f, true);
        }

        private void Unload()
        {
            // Without an ArmySpawner nothing is deployed, though the caller has already lowered
            // toDrop.
            if (army == null)
            {
                return;
            }
            Vector3 right = transform.right;
            Vector3 fwd = transform.forward;
            float side = Random.value < 0.5f ? -1f : 1f;
            // Default spot: 4.5 to 7 units to a random side and up to 3 along the body.
            Vector3 at = transform.position + right * side * Random.Range(4.5f, 7f) + fwd * Random.Range(-3f, 3f);
            TransportMark mark = GetComponent<TransportMark>();
            if (mark != null && mark.passengers.Count > 0)
            {
                // Climb out one at a time: the soldier appears beside the seated passenger he replaces.
                GameObject man = mark.passengers[mark.passengers.Count - 1];
                // While passengers remain, the newest one sets the spot, 2.5 to the side; with 4
                // seats and 4 to 6 drops, any extra soldiers use the default spot.
                if (man != null)
                {
                    at = man.transform.position + right * side * 2.5f;
                }
                // Lowers the passenger count by one through TransportMark.
                mark.SetPassengerCount(mark.passengers.Count - 1);
            }
            // One soldier is deployed per call, whether or not a seated passenger was shown.
            army.DeploySoldier(team, at);
        }
    }
}
