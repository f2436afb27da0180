using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>The raid as the HUD, scoreboard and end screen show it (clients fill it from StateMsg).</summary>
    public struct EscortInfo
    {
        public bool active;
        public int bombersAlive, bombersTotal, buildingsDown, buildingsTotal;
    }

    /// <summary>
    /// Bomber Escort, run by the authority: builds the city and its flak, flies the bomber stream north over it
    /// in formation, gives the bots their targets and escort slots, and calls the round done when the bombers
    /// are all down or through the city.
    /// </summary>
    public class EscortDirector : MonoBehaviour
    {
        public static EscortDirector I { get; private set; }
        /// <summary>An escort round is simulated here (I is set).</summary>
        public static bool Active => I != null;
        /// <summary>Read live on the authority until the round ends, then kept for the end screen.</summary>
        public static EscortInfo Info { get { if (I != null && !MatchManager.RoundOver) I.Refresh(); return info; } set { info = value; } }
        static EscortInfo info;

        /// <summary>
        /// The bomb run is called when the anchor passes z 509 (CityZ - Lead); GunBack is the
        /// seconds before a lost flak gun is replaced.
        /// </summary>
        const float StartZ = -700f, Altitude = 300f, Lead = 100f, CityZ = 609f, CityEnd = 1500f, GunBack = 30f;
        public bool Running { get; private set; }
        /// <summary>The bombers are gone or through the city: the round is over.</summary>
        public bool Done { get; private set; }
        public Vector3 AnchorPos { get; private set; }
        public Vector3 AnchorForward => Vector3.forward;

        readonly List<BomberFlight> bombers = new List<BomberFlight>();
        readonly List<GameObject> guns = new List<GameObject>();
        readonly List<KeyValuePair<float, CityBuilder.GunSite>> lost = new List<KeyValuePair<float, CityBuilder.GunSite>>();
        readonly List<int> ranks = new List<int>();
        float cruise = 20f, oldX, oldZ, nextRanks;
        int lastAlive;
        bool greeted, bombRun, over;

        /// <summary>Start the raid (the round's start, after the old one is stopped).</summary>
        public static void Begin(int citySeed)
        {
            // Stopping first unhooks the old raid's events before the new director subscribes.
            Stop();
            I = new GameObject("Escort Director").AddComponent<EscortDirector>();
            I.Launch(citySeed);
        }

        /// <summary>Tear the raid down: bombers, flak, the city; safe when none runs.</summary>
        public static void Stop()
        {
            // Reset even when nothing runs, so no old numbers survive into the next round.
            Info = default(EscortInfo);
            if (I == null) return;
            var d = I;
            // Cleared before teardown so Active is false at once and Info no longer refreshes from
            // this director.
            I = null;
            FlakGun.Lost -= d.GunLost;
            // Collapse is static, so this removes exactly the hook Launch added; left in place it
            // would outlive the raid.
            Damageable.AnyKilled -= Collapse;
            foreach (var b in d.bombers) if (b != null) Destroy(b.gameObject);
            foreach (var g in d.guns) if (g != null) Destroy(g);
            // oldX is above zero only when Launch saved bounds from a MatchManager.
            if (MatchManager.I != null && d.oldX > 0f) { MatchManager.I.boundsX = d.oldX; MatchManager.I.boundsZ = d.oldZ; }
            CityBuilder.Clear();
            Destroy(d.gameObject);
        }

        void Launch(int seed)
        {
            CityBuilder.Build(seed);
            foreach (var site in CityBuilder.GunSites) guns.Add(FlakGun.Spawn(site, "Flak", false));
            FlakGun.Lost += GunLost;
            Damageable.AnyKilled += Collapse;
            var mm = MatchManager.I;
            if (mm != null) { oldX = mm.boundsX; oldZ = mm.boundsZ; mm.boundsX = 1250f; mm.boundsZ = 1790f; }
            // The upper bound is exclusive, so x runs from -400 to 400; the same seed always gives
            // the same start.
            float x = new System.Random(seed).Next(-400, 401);
            AnchorPos = new Vector3(x, BattleCatalog.TerrainHeight(x, StartZ) + Altitude, StartZ);
            var def = PlaneCatalog.I != null ? PlaneCatalog.I.BomberDef() : null;
            for (int i = 0; def != null && i < (def.airship ? 3 : 6); i++)
            {   // airships line abreast; bombers in two vics of three, the wings back and up a little
                // Bomber 4 sits at right -45, back 100 + 130 + 40 = 270, alt 8 - 20 = -12; airship
                // 0 at right -110, back 140.
                float right = def.airship ? (i - 1) * 110f : i % 3 == 0 ? 0f : i % 3 == 1 ? -45f : 45f;
                float back = Lead + (def.airship ? (i == 1 ? 0f : 40f) : i / 3 * 130f + (i % 3 == 0 ? 0f : 40f));
                float alt = def.airship ? 0f : (i % 3 == 0 ? 0f : 8f) - i / 3 * 20f;
                var go = PlaneFactory.Build(def, Team.Allies, (def.airship ? "Airship " : "Bomber ") + (i + 1), false,
                                            AnchorPos + new Vector3(right, alt, -back), Quaternion.LookRotation(AnchorForward));
                var pc = go.GetComponent<PlaneController>();
                var b = go.AddComponent<BomberFlight>();
                b.index = i; b.right = right; b.back = back; b.alt = alt; b.airship = def.airship;
                // 60% of the speed range, capped at 28: min 20 and max 40 give 32, so 28. The
                // director keeps the last bomber's value.
                b.cruise = cruise = Mathf.Min(28f, Mathf.Lerp(pc.minSpeed, pc.maxSpeed, 0.6f));
                bombers.Add(b);
            }
            Running = true;
            lastAlive = Info.bombersAlive;
        }

        void Update()
        {
            var i = Info;
            // Comes before the RoundOver return so the closing call is still made after the round
            // ends; over keeps it to once.
            if (Done && !over) { over = true; BotTaunts.OnEscort(i.bombersAlive > 0 ? BotTaunts.EscortCall.DoneGood : BotTaunts.EscortCall.DoneBad); }
            if (MatchManager.RoundOver) return;   // Info stays as it was for the end screen
            if (Running) AnchorPos += AnchorForward * cruise * Time.deltaTime;
            if (!greeted) { greeted = true; BotTaunts.OnEscort(BotTaunts.EscortCall.Start); }
            if (!bombRun && AnchorPos.z > CityZ - Lead) { bombRun = true; BotTaunts.OnEscort(BotTaunts.EscortCall.BombRun); }
            // The loss of the last bomber is left to the DoneBad call.
            if (i.bombersAlive < lastAlive && i.bombersAlive > 0) BotTaunts.OnEscort(BotTaunts.EscortCall.BomberLost);
            lastAlive = i.bombersAlive;
            // Walks backwards because entries are removed in the loop.
            for (int k = lost.Count - 1; k >= 0; k--)   // a lost flak gun is replaced: the new one drives in
                if (Time.time >= lost[k].Key) { guns.Add(FlakGun.Spawn(lost[k].Value, "Flak", true)); lost.RemoveAt(k); }
        }

        void Refresh()
        {
            int alive = 0, through = 0;
            foreach (var b in bombers) if (b != null && b.Alive) { alive++; if (b.PastCity) through++; }
            info = new EscortInfo { active = true, bombersAlive = alive, bombersTotal = bombers.Count,
                                    buildingsDown = CityBuilder.Destroyed, buildingsTotal = CityBuilder.Total };
            // With no bomber alive both counts are 0, so the round is also done when all are shot
            // down.
            Done = alive == through;
        }

        void GunLost(CityBuilder.GunSite site) { lost.Add(new KeyValuePair<float, CityBuilder.GunSite>(Time.time + GunBack, site)); }

        /// <summary>A building the raid destroys falls in (clients see it through the net's collapse event).</summary>
        static void Collapse(Damageable d, Owner by)
        {
            var cb = d.kind == TargetKind.Structure ? d.GetComponent<CityBuilding>() : null;
            if (cb != null) cb.Collapse();
        }

        /// <summary>A raid bomber or airship, also a client's puppet of one.</summary>
        public static bool IsBomberPlane(Damageable d)
        {
            if (d == null) return false;
            var m = d.GetComponent<AirshipMarker>();
            // && binds before ||: either a BomberFlight, or a marker whose def is an escort
            // bomber.
            return d.GetComponent<BomberFlight>() != null || m != null && m.def != null && m.def.escortBomber;
        }

        public bool IsBomber(Damageable plane) { return IsBomberPlane(plane); }

        public Vector3 SlotWorld(BomberFlight b) { return AnchorPos + new Vector3(b.right, b.alt, -b.back); }

        /// <summary>The middle of the live bombers (the anchor when none is left).</summary>
        Vector3 Stream()
        {
            Vector3 sum = Vector3.zero; int n = 0;
            foreach (var b in bombers) if (b != null && b.Alive) { sum += b.transform.position; n++; }
            return n > 0 ? sum / n : AnchorPos;
        }

        public float DistToBomber(Vector3 p)
        {
            // With no live bomber this stays 1e6, which fails the 900 m test in PickTarget.
            float best = 1e6f;
            foreach (var b in bombers) if (b != null && b.Alive) best = Mathf.Min(best, Vector3.Distance(p, b.transform.position));
            return best;
        }

        /// <summary>Escorts go for the raiders near the bombers (nearest them first), then any near them, then (with bombs) the flak;
        /// raiders go for the nearest bomber, now and then for an escort close by.</summary>
        public Damageable PickTarget(Team team, Vector3 from, bool hasBombs)
        {
            int planes = Damageable.Mask(TargetKind.Plane);
            Damageable best = null;
            if (team == Team.Allies)
            {
                float bd = float.MaxValue;
                foreach (var d in Damageable.All)
                    if (d != null && !d.Dead && d.kind == TargetKind.Plane && d.team == Team.Central)
                    {
                        float k = DistToBomber(d.transform.position);   // near a bomber, and the nearer us the better
                        // Score is distance to the bomber plus half the distance to us: 200 m from
                        // a bomber and 600 m from us scores 500.
                        if (k < 900f && k + 0.5f * Vector3.Distance(from, d.transform.position) < bd) { bd = k + 0.5f * Vector3.Distance(from, d.transform.position); best = d; }
                    }
                if (best == null) best = Damageable.Nearest(team, from, 1200f, planes);
                if (best == null && hasBombs) best = Damageable.Nearest(team, from, 2500f, Damageable.Mask(TargetKind.Gun));
                return best;
            }
            var near = Damageable.Nearest(team, from, 250f, planes);
            // A non-bomber within 250 m is taken on about 30% of calls; otherwise the nearest
            // bomber.
            if (near != null && !IsBomberPlane(near) && Random.value < 0.3f) return near;
            float bb = float.MaxValue;
            foreach (var b in bombers)
                if (b != null && b.Alive)
                { float k = (b.transform.position - from).sqrMagnitude; if (k < bb) { bb = k; best = b.GetComponent<Damageable>(); } }
            return best != null ? best : Damageable.Nearest(team, from, 3000f, planes);
        }

        /// <summary>Stable place of an Allied bot among the live ones (refreshed each second).</summary>
        public int EscortRank(int instanceId)
        {
            // Rebuilt at most once a second; sorting by instance id keeps each bot's place steady
            // between rebuilds.
            if (Time.time >= nextRanks)
            {
                nextRanks = Time.time + 1f;
                ranks.Clear();
                foreach (var bp in FindObjectsOfType<BotPilot>())
                { var d = bp.GetComponent<Damageable>(); if (d != null && !d.Dead && d.team == Team.Allies) ranks.Add(bp.GetInstanceID()); }
                ranks.Sort();
            }
            int r = ranks.IndexOf(instanceId);
            // An id not in the list gets the next rank after all listed ones.
            return r >= 0 ? r : ranks.Count;
        }

        /// <summary>Escort slots in pairs on both flanks of the stream, stepping out, up and back with rank.</summary>
        public bool PatrolSlot(Vector3 p, int rank, out Vector3 slotPos, out Vector3 slotVel)
        {
            slotVel = AnchorForward * cruise;
            int pair = rank / 2;
            // Rank 5 is pair 2 on the right: 200 out, 100 up, 60 ahead. Rank 9 is pair 4: 110 out,
            // 75 up, 20 behind.
            slotPos = Stream() + new Vector3((rank % 2 == 0 ? -1f : 1f) * (110f + 45f * (pair % 4)), 50f + 25f * (pair % 3), 60f - 80f * (pair / 4));
            // The out values are always set; the result says whether the slot applies.
            return Running && Info.bombersAlive > 0;
        }

        /// <summary>Circling point for a bot with nothing to do: escorts round the stream, raiders over the city ahead of it.</summary>
        public Vector3 PatrolPoint(Team team, Vector3 p, int seed)
        {
            // The phase seed % 628 × 0.01 spans about a full circle in radians; the radius steps
            // from 220 to 380 by 40.
            float a = Time.time * 0.25f + seed % 628 * 0.01f, r = 220f + seed % 5 * 40f;
            // Raiders circle 500 ahead of the anchor, held within the city's z range 609 to 1500.
            Vector3 c = team == Team.Allies ? Stream() : new Vector3(AnchorPos.x, AnchorPos.y, Mathf.Clamp(AnchorPos.z + 500f, CityZ, CityEnd));
            return c + new Vector3(Mathf.Cos(a) * r, 30f + seed % 3 * 25f, Mathf.Sin(a) * r);
        }
    }
}
