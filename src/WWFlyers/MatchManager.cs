/*
 * The match runs as a state machine through Menu, Lobby, Playing and Ended. Each frame, on the
 * authority, TickRound respawns bots and humans after RespawnDelay, enforces the bounds and
 * tallies votes. It ends the round on the score limit, the clock, a passed vote or a finished
 * escort. End scores the round and schedules the next one, which StartRound rebuilds from scratch.
 * Humans and bots share PilotRecords in Records, and kills arrive through Damageable.AnyKilled
 * into OnKilled. A client skips the authority work: it takes its state from ApplyLobby and
 * ApplyState, and builds its own bodies through ClientSpawned and ClientFoot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// The round, from the pick to the end screen and the next one: who takes part, their bodies,
    /// respawns, scoring, the clock, votes and the cameras. The authority (single player, host,
    /// unattended server) runs it; a client mirrors what the server sends.
    /// </summary>
    public class MatchManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently woken manager is the one reached here.
        /// </summary>
        public static MatchManager I { get; private set; }
        /// <summary>The round has ended: weapons go quiet, nobody respawns.</summary>
        public static bool RoundOver => I != null && I.State == MatchState.Ended;

        /// <summary>
        /// All in seconds: respawn wait, grace time outside the bounds, vote length,
        /// dedicated-server lobby countdown and the hold after the victory tour.
        /// </summary>
        const float RespawnDelay = 5f, OobSeconds = 5f, VoteSeconds = 30f, LobbyPick = 15f, EndHold = 5f;
        static readonly string[] AlliedNames = { "Ball", "Bishop", "Mannock", "McCudden", "Rickenbacker", "Guynemer", "Fonck", "Nungesser", "Luke", "Barker" };
        static readonly string[] CentralNames = { "Richthofen", "Udet", "Boelcke", "Immelmann", "Voss", "Lowenhardt", "Jacobs", "Berthold", "Brumowski", "Buckler" };

        /// <summary>
        /// deadAt is -1 while the bot has a plane; TickRound stamps it on the first frame the plane
        /// is gone and rebuilds the plane RespawnDelay later.
        /// </summary>
        class Bot { public PilotRecord rec; public GameObject plane; public float deadAt = -1f; }

        /// <summary>Menu (the zero state) on the title; Lobby once a net session is up and no round runs.</summary>
        public MatchState State { get => state == MatchState.Menu && Online ? MatchState.Lobby : state; private set => state = value; }
        public Human Local { get; private set; }
        public List<PilotRecord> Records { get; } = new List<PilotRecord>();
        public PilotRecord PlayerRec => Local != null ? Local.rec : null;
        public Team Winner { get; private set; }
        public float TimeLeft { get; private set; }
        /// <summary>
        /// -1 means no next round is scheduled; End sets it to -1 offline, so the end screen then
        /// stays until left.
        /// </summary>
        public float NextBattleIn { get; private set; } = -1f;
        public float PickRemaining { get; private set; }
        public string RecordLine { get; private set; } = "";
        /// <summary>
        /// Half-extents of the combat area around the origin, used by Bounds and by Plane's spawn
        /// placement.
        /// </summary>
        public float boundsX = 800f, boundsZ = 1050f;

        public bool VoteActive { get; private set; }
        public string VoteCaller { get; private set; } = "";
        public int VoteYes { get; private set; }
        public int VoteNo { get; private set; }
        public int VoteExpected { get; private set; }
        public float VoteLeft { get; private set; }

        MatchState state;
        readonly List<Human> others = new List<Human>();
        readonly List<Bot> bots = new List<Bot>();
        /// <summary>
        /// Maps each human to 1 (yes) or 2 (no); voting again overwrites the earlier ballot.
        /// </summary>
        readonly Dictionary<Human, int> ballots = new Dictionary<Human, int>();
        /// <summary>
        /// Indexed by (int)Team, so any Team value fits; StartRound and BackToMenu reset only the
        /// Allies and Central entries.
        /// </summary>
        readonly int[] score = new int[3];
        /// <summary>
        /// Record ids start at 1 and only grow. localRec is the client's own record id from the
        /// server, used by ApplyState to relink Local.rec after records are rebuilt.
        /// </summary>
        int nextRec = 1, localRec;
        ArmySpawner spawner;

        static bool Client => NetSession.IsClientMode;
        static bool Online => NetSession.I != null && NetSession.I.Mode != NetMode.Offline;
        /// <summary>
        /// Found or created on first use and then cached.
        /// </summary>
        ArmySpawner Spawner => spawner != null ? spawner
            : spawner = FindFirstObjectByType<ArmySpawner>() ?? new GameObject("ArmySpawner").AddComponent<ArmySpawner>();

        public int TeamScore(Team t) { return score[(int)t]; }
        public bool IsSpectating => Local == null || !Local.inBattle;
        public bool OnFoot => Local != null && Local.foot != null;
        public bool IsGunner => !IsSpectating && RoleOf(Local) == PlayerRole.Gunner;
        public bool IsInfantry => !IsSpectating && RoleOf(Local) == PlayerRole.Soldier;
        /// <summary>
        /// Needs a live body of some kind; diedAt &gt;= 0 marks the wait before a respawn.
        /// </summary>
        public bool PlayerControlled => State == MatchState.Playing && !IsSpectating && Local.diedAt < 0f
                                        && (Local.plane != null || Local.gun != null || Local.foot != null);
        public GameObject PlayerPlane => Local != null && Local.plane != null ? Local.plane : null;
        public Team PlayerTeam => Local != null ? Local.team : Team.None;
        public Team ViewTeam => IsSpectating ? Team.None : Local.team;
        /// <summary>
        /// 0 when there is no pending respawn; otherwise the seconds left of the 5 s wait.
        /// </summary>
        public float RespawnIn => Local != null && Local.diedAt >= 0f ? Mathf.Max(0f, Local.diedAt + RespawnDelay - Time.time) : 0f;
        /// <summary>
        /// -1 while inside the bounds, else the seconds of grace left.
        /// </summary>
        public float OutOfBoundsLeft => Local != null && Local.oob >= 0f ? Mathf.Max(0f, Local.oob + OobSeconds - Time.time) : -1f;
        public bool CanVote => State == MatchState.Playing && !IsSpectating;

        /// <summary>
        /// Escort puts everyone in a plane, whatever role they picked.
        /// </summary>
        static PlayerRole RoleOf(Human h) => MatchRules.Mode == GameMode.Escort ? PlayerRole.Pilot : h.role;

        public IEnumerable<Human> AllHumans()
        {
            // Local comes first and is null on a command-line server.
            if (Local != null) yield return Local;
            foreach (var h in others) yield return h;
        }

        void Awake()
        {
            I = this;
            if (!NetSession.CommandLineServer) Local = new Human { name = PlayerPrefs.GetString("ww_name", "Pilot"), isLocal = true };
            // A static event, so OnDestroy must unsubscribe or a destroyed manager would still
            // receive kills.
            Damageable.AnyKilled += OnKilled;
        }

        void OnDestroy() { Damageable.AnyKilled -= OnKilled; }

        void Start() { RefreshBackdrop(); }

        // ================= the frame =================
        void Update()
        {
            float dt = Time.deltaTime;
            var net = NetSession.I != null ? NetSession.I.Mode : NetMode.Offline;
            // A dedicated server has no title screen; it goes straight to the lobby and starts the
            // 15 s pick countdown.
            if (state == MatchState.Menu && net == NetMode.Dedicated) { State = MatchState.Lobby; PickRemaining = LobbyPick; }
            BattleVoices.Tick();
            BomberDrone.Tick();
            Cameras();

            // The match clock and vote timer run on clients too, so their displays count down
            // between state messages.
            if (State == MatchState.Playing) { TimeLeft = Mathf.Max(0f, TimeLeft - dt); if (VoteActive) VoteLeft = Mathf.Max(0f, VoteLeft - dt); }
            if (State == MatchState.Lobby && PickRemaining > 0f) PickRemaining = Mathf.Max(0f, PickRemaining - dt);
            // A client only counts down for display and stamps its own out-of-bounds time without
            // the authority to shoot itself down, then stops before any authority work.
            if (Client) { if (NextBattleIn > 0f) NextBattleIn = Mathf.Max(0f, NextBattleIn - dt); Bounds(Local, false); return; }

            // When the pick countdown runs out, only humans already in battle or queued join
            // (everyone is false).
            if (net == NetMode.Dedicated && State == MatchState.Lobby && PickRemaining <= 0f) StartRound(false, false);
            else if (State == MatchState.Playing) TickRound();
            else if (State == MatchState.Ended && NextBattleIn >= 0f)
            {
                // Counts down the tour and hold, then starts the next round with the planned era
                // and mode (next is true).
                if (NextBattleIn > 0f) NextBattleIn = Mathf.Max(0f, NextBattleIn - dt);
                else StartRound(true, false);
            }
        }

        void TickRound()
        {
            // Bot respawn is two steps: the first frame without a plane stamps deadAt, and 5 s
            // later a new plane is built.
            foreach (var b in bots)
                if (b.plane == null)
                {
                    if (b.deadAt < 0f) b.deadAt = Time.time;
                    else if (Time.time - b.deadAt >= RespawnDelay) { b.plane = BotPlane(b.rec); b.deadAt = -1f; }
                }
            int voters = 0;
            foreach (var h in AllHumans())
            {
                if (!h.inBattle) continue;
                // A human who chose to watch loses the body and leaves the battle, so is not
                // counted as a voter.
                if (h.spectate) { Despawn(h); h.inBattle = false; continue; }
                voters++;
                // Also catches a body that vanished without a kill event, such as one destroyed
                // elsewhere.
                if (h.diedAt < 0f && h.plane == null && h.gun == null && h.foot == null) h.diedAt = Time.time;
                // Spawn goes through Body, which resets diedAt, so this fires once per death.
                if (h.diedAt >= 0f && Time.time - h.diedAt >= RespawnDelay) Spawn(h, RoleOf(h));
                Bounds(h, true);
            }

            // The floor of 1 keeps a vote with no humans in battle from passing on zero ballots.
            // For example, 3 voters in battle and 2 yes with 1 no settles the vote at once and
            // ends the round.
            VoteExpected = Mathf.Max(1, voters);
            VoteYes = ballots.Count(b => b.Value == 1);
            VoteNo = ballots.Count(b => b.Value == 2);
            if (VoteActive && (VoteYes + VoteNo >= VoteExpected || VoteLeft <= 0f))
            {
                VoteActive = false;
                if (VoteYes > VoteNo) { End(Leader()); return; }   // a tie keeps playing
            }

            // Escort ends only when the director reports done; Classic ends on either team's score
            // limit or the clock.
            if (MatchRules.Mode == GameMode.Escort)
            { if (EscortDirector.I != null && EscortDirector.I.Done) End(Leader()); }
            else if (TeamScore(Team.Allies) >= NetSession.ScoreLimit || TeamScore(Team.Central) >= NetSession.ScoreLimit || TimeLeft <= 0f)
                End(Leader());
        }

        Team Leader()
        {
            int a = TeamScore(Team.Allies), c = TeamScore(Team.Central);
            // Equal scores give Team.None.
            return a > c ? Team.Allies : c > a ? Team.Central : Team.None;
        }

        /// <summary>A flyer outside the combat area gets a few seconds to turn back, then is shot down.</summary>
        void Bounds(Human h, bool authority)
        {
            if (h == null) return;
            // A human with no plane is checked at the origin, so with the default bounds gunners
            // and soldiers never count as outside.
            var p = h.plane != null ? h.plane.transform.position : Vector3.zero;
            if (Mathf.Abs(p.x) <= boundsX && Mathf.Abs(p.z) <= boundsZ) { h.oob = -1f; return; }
            // The first frame outside stamps the time. Only the authority applies the fatal hit, 5
            // s later, and clearing oob first keeps it from repeating.
            if (h.oob < 0f) h.oob = Time.time;
            else if (authority && Time.time - h.oob > OobSeconds) { h.oob = -1f; h.plane.GetComponent<Damageable>().Hit(1e6f, null, "LEFT THE BATTLEFIELD"); }
        }

        /// <summary>One camera at a time: chase in a plane, the cannon's own, the spectator's, the victory tour.
        /// On foot FootSoldier drives the camera itself.</summary>
        void Cameras()
        {
            var cam = Camera.main;
            if (cam == null || Local == null) return;
            bool play = State == MatchState.Playing, live = play && Local.inBattle;
            bool gunner = live && RoleOf(Local) == PlayerRole.Gunner;
            // Each camera component is switched on or off every frame, so at most one of these is
            // active. The chase camera stays off while a human whose last body was a soldier has
            // no plane.
            Cam<VictoryCam>(cam, State == MatchState.Ended);
            Cam<SpectatorCam>(cam, play && !Local.inBattle);
            Cam<GunnerCam>(cam, gunner);
            var chase = Cam<ChaseCamera>(cam, live && !gunner && Local.foot == null && (Local.plane != null || !Local.lastOnFoot));
            if (chase != null && Local.plane != null) chase.target = Local.plane.transform;
        }

        /// <summary>
        /// Adds the component only when it is wanted; it never removes one, it just disables it.
        /// Returns null when the component is absent and not wanted.
        /// </summary>
        static T Cam<T>(Camera cam, bool on) where T : Behaviour
        {
            var c = cam.GetComponent<T>();
            if (c == null && on) c = cam.gameObject.AddComponent<T>();
            if (c != null && c.enabled != on) c.enabled = on;
            return c;
        }

        // ================= the round =================
        /// <summary>Single player: the local pilot's choice, then straight into the round.</summary>
        public void StartMatch(Team team, int planeIdx, PlayerRole role)
        {
            // Returns without a local human, which is the case on a command-line server.
            if (Local == null) return;
            Local.team = team; Local.planeIdx = planeIdx; Local.role = role;
            Local.spectate = false; Local.footClass = SoldierClasses.Chosen;
            StartRound(false, true);
        }

        /// <summary>Host's START MATCH: everybody in the lobby who is not watching takes part.</summary>
        public void StartOnline() { if (State != MatchState.Playing) StartRound(false, true); }

        /// <summary>
        /// next applies the era and mode planned for the next round; otherwise a fresh era is
        /// rolled. The round after this one is then planned either way.
        /// </summary>
        void StartRound(bool next, bool everyone)
        {
            ClearBodies();
            if (next) MatchRules.ApplyNext(); else MatchRules.RollEra();
            MatchRules.PlanNext();
            bool escort = MatchRules.Mode == GameMode.Escort;
            Night.Set(escort && MatchRules.NightRaid);
            // A new random seed each round gives a new road layout.
            BattleRoad.Generate(Random.Range(1, 100000));
            TeamOrders.Reset();
            if (escort) TeamOrders.SetDefault(Team.Allies, BotOrder.DefendBombers);
            EscortDirector.Stop();
            // The assignment both stores the city seed on NetSession and passes it to the
            // director.
            if (escort) { Spawner.Stop(); BattleStats.Reset(); EscortDirector.Begin(NetSession.CitySeed = Random.Range(1, 100000)); }
            else Spawner.Begin();

            // Records is emptied here, so every human's old record drops out and Spawn makes a new
            // one.
            Records.Clear(); ballots.Clear();
            score[(int)Team.Allies] = score[(int)Team.Central] = 0;
            TimeLeft = NetSession.MatchSeconds; Winner = Team.None; RecordLine = "";
            NextBattleIn = -1f; PickRemaining = 0f; VoteActive = false;
            State = MatchState.Playing;

            var ins = new List<Human>();
            foreach (var h in AllHumans())
            {
                // Joining needs not spectating, plus either a start for everyone, an earlier stay
                // in battle or a queued EnterBattle. The flags are cleared for every human either
                // way.
                if (!h.spectate && (everyone || h.inBattle || h.wantsIn)) ins.Add(h);
                h.inBattle = h.wantsIn = false; h.rec = null; h.diedAt = -1f;
                if (escort) h.team = Team.Allies;
            }
            foreach (Team t in new[] { Team.Allies, Team.Central })
            {
                // Classic gives each side TeamSize seats. Escort gives Central EscortSlots and
                // Allies the same only with EscortFill, otherwise none. Bots fill the seats left
                // by humans; for example, 6 seats with 2 allied humans adds 4 allied bots, and
                // more humans than seats adds none.
                int seats = !escort ? NetSession.TeamSize : t == Team.Central || MatchRules.EscortFill ? MatchRules.EscortSlots : 0;
                for (int n = seats - ins.Count(h => h.team == t); n > 0; n--) AddBot(t);
            }
            // Humans are placed after the bots, so the planes they avoid include the bots' planes.
            foreach (var h in ins) Spawn(h, RoleOf(h));
        }

        void End(Team winner)
        {
            if (MatchRules.Mode == GameMode.Escort)
            {   // the mission bonus, shared evenly among the escort
                var e = EscortDirector.Info;
                var allies = Records.FindAll(r => r.team == Team.Allies);
                // Integer division. For example, 5 buildings down with 3 bombers alive shared by 4
                // allies gives 3 each, and the team gains 12.
                int share = allies.Count > 0 ? e.buildingsDown * e.bombersAlive / allies.Count : 0;
                foreach (var r in allies) r.score += share;
                score[(int)Team.Allies] += share * allies.Count;
                // In escort the passed-in winner is replaced: any surviving bomber means the
                // Allies won.
                winner = e.bombersAlive > 0 ? Team.Allies : Team.Central;
            }
            State = MatchState.Ended; Winner = winner; VoteActive = false;
            RecordLine = HighScores.SubmitRound(MatchRules.Mode, MatchRules.CurrentEra, Records);
            // Online, the next round follows the victory tour plus 5 s; offline it is -1, so
            // Update never starts another round.
            NextBattleIn = Online ? VictoryCam.TourSeconds(Records.Count) + EndHold : -1f;
        }

        /// <summary>Leave the round (and the net session) for the title.</summary>
        public void BackToMenu()
        {
            // The session is stopped first, so Online and State read as offline for the rest of
            // this method.
            if (Online) NetSession.I.Stop();
            ClearBodies();
            EscortDirector.Stop();
            others.Clear(); Records.Clear(); ballots.Clear();
            if (Local != null) { Local.inBattle = Local.spectate = Local.wantsIn = false; Local.rec = null; Local.diedAt = Local.oob = -1f; }
            score[(int)Team.Allies] = score[(int)Team.Central] = 0;
            State = MatchState.Menu; Winner = Team.None; RecordLine = "";
            NextBattleIn = -1f; TimeLeft = PickRemaining = 0f; VoteActive = false;
            Night.Set(false);
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;   // the menus' pointer
            RefreshBackdrop();
            // Finds canvases named GameUI and shows only the Title page among these three.
            foreach (var c in FindObjectsOfType<Canvas>())   // GameUI's pages: the title again, whatever was up
                if (c.name == "GameUI")
                    foreach (var page in new[] { "Select", "Connecting", "Title" })
                    { var p = c.transform.Find(page); if (p != null) p.gameObject.SetActive(page == "Title"); }
        }

        /// <summary>The menus' view: the empty field of the current era.</summary>
        public void RefreshBackdrop()
        {
            // The backdrop is rebuilt only on the title or in the lobby, and never on a client.
            if (State == MatchState.Playing || State == MatchState.Ended || Client) return;
            Spawner.Stop();
            RoadScenery.Rebuild(false);
            var cam = Camera.main;
            // A fixed overview pose above the origin, looking slightly down across the field.
            if (cam != null) cam.transform.SetPositionAndRotation(new Vector3(0f, 80f, -520f), Quaternion.Euler(12f, 0f, 0f));
        }

        void ClearBodies()
        {
            foreach (var h in AllHumans()) Despawn(h);
            // Bot records are not removed here; StartRound and BackToMenu empty Records
            // separately.
            foreach (var b in bots) if (b.plane != null) Destroy(b.plane);
            bots.Clear();
        }

        // ================= people and bots =================
        public void AddHuman(Human h) { others.Add(h); }

        /// <summary>
        /// The ballot goes too, so a leaver's vote no longer counts.
        /// </summary>
        public void RemoveHuman(Human h) { Despawn(h); others.Remove(h); ballots.Remove(h); }

        /// <summary>In now during a round, else at the start of the next one.</summary>
        public void EnterBattle(Human h)
        {
            if (h == null) return;
            h.spectate = false;
            // Outside a round the human is queued for the next StartRound; inside one, he joins
            // now unless he is already in battle.
            if (State != MatchState.Playing) h.wantsIn = true;
            else if (!h.inBattle) Spawn(h, RoleOf(h));
        }

        /// <summary>Offline or host: stop playing to watch, or back in.</summary>
        public void SetLocalSpectate(bool on)
        {
            if (Local == null || State != MatchState.Playing) return;
            Local.spectate = on;
            // Clearing diedAt stops a pending respawn countdown from showing while watching.
            if (on) { Despawn(Local); Local.inBattle = false; Local.diedAt = -1f; }
            else if (!Local.inBattle) Spawn(Local, RoleOf(Local));
        }

        /// <summary>Client: drop the local body to watch (the server hears it through the lobby choice).</summary>
        public void ClientLeaveBattle()
        {
            if (Local == null) return;
            Despawn(Local); Local.inBattle = false; Local.diedAt = -1f;
        }

        PilotRecord NewRecord(Team t, string name, bool human)
        {
            var r = new PilotRecord { id = nextRec++, team = t, name = name, isHuman = human };
            Records.Add(r);
            return r;
        }

        void AddBot(Team t)
        {
            var names = t == Team.Allies ? AlliedNames : CentralNames;
            int n = bots.Count(b => b.rec.team == t);
            // For example, the eleventh Central bot (n = 10) gets names[0] + " 2", and the
            // twenty-first gets names[0] + " 3".
            var r = NewRecord(t, names[n % names.Length] + (n >= names.Length ? " " + (n / names.Length + 1) : ""), false);
            bots.Add(new Bot { rec = r, plane = BotPlane(r) });
        }

        GameObject BotPlane(PilotRecord r)
        {
            var list = PlaneCatalog.I.ForTeam(r.team);
            return Plane(r, list[Random.Range(0, list.Length)], null);
        }

        /// <summary>A live plane for a pilot: a bot's flies itself, the local player's takes input.
        /// Without a place it comes in over its own side (the escort's by the bombers).</summary>
        GameObject Plane(PilotRecord r, PlaneDef def, Human h, Vector3? at = null, Quaternion? rot = null)
        {
            // Allies come in on the negative-z side facing +z, and Central the reverse.
            float side = r.team == Team.Allies ? -1f : 1f;
            Vector3 p;
            if (at.HasValue) p = at.Value;
            else if (MatchRules.Mode == GameMode.Escort && r.team == Team.Allies && EscortDirector.I != null)
                p = EscortDirector.I.AnchorPos + Random.insideUnitSphere * 80f;
            else
                for (int tries = 0; ; tries++)   // clear of the planes already up
                {
                    float x = Random.Range(-0.5f, 0.5f) * boundsX, z = side * boundsZ * 0.6f;
                    p = new Vector3(x, BattleCatalog.TerrainHeight(x, z) + Random.Range(140f, 220f), z);
                    if (tries == 8 || !Damageable.All.Exists(d => d.kind == TargetKind.Plane && (d.transform.position - p).sqrMagnitude < 1600f)) break;
                }
            var go = PlaneFactory.Build(def, r.team, r.name, h != null, p, rot ?? Quaternion.LookRotation(new Vector3(0f, 0f, -side)));
            // Links the plane to the record both ways that OnKilled and scoring read: through
            // Owner and through Damageable.recId.
            go.GetComponent<Owner>().rec = r;
            go.GetComponent<Damageable>().recId = r.id;
            r.lastBody = 0; r.planeDef = PlaneCatalog.I.IndexOf(def); r.planeSkin = def.skin;
            // A remote human's plane gets no pilot component, because the net moves it.
            if (h == null) go.AddComponent<BotPilot>();
            else if (h.isLocal) { go.AddComponent<PlaneInput>(); go.AddComponent<HumanPilot>(); }
            return go;
        }

        /// <summary>A human's next body on the authority, by role; his client hears of it.</summary>
        void Spawn(Human h, PlayerRole role, Vector3? at = null, Quaternion? rot = null)
        {
            // Read before Body sets inBattle, so the join taunt fires only for a human coming in,
            // not for a respawn.
            bool first = !h.inBattle;
            if (MatchRules.Mode == GameMode.Escort) h.team = Team.Allies;
            // A new record is made when there is none or the old one dropped out of a cleared
            // Records.
            if (h.rec == null || !Records.Contains(h.rec)) h.rec = NewRecord(h.team, h.name, true);
            h.rec.team = h.team;
            var list = PlaneCatalog.I.ForTeam(h.team);
            // An out-of-range planeIdx, such as -1, picks a random plane.
            var body = Body(h, role, list[h.planeIdx >= 0 && h.planeIdx < list.Length ? h.planeIdx : Random.Range(0, list.Length)],
                            at, rot, h.isLocal ? PlayerGun.Mode.Local : PlayerGun.Mode.Remote);
            // The remote human's client hears of the new body.
            if (!h.isLocal) NetSession.I.ServerSpawned(h, body);
            if (first) BotTaunts.OnHumanJoined(h.name, role == PlayerRole.Gunner);
        }

        /// <summary>A fresh body: the cannon, a soldier (at the line unless placed) or a plane.</summary>
        GameObject Body(Human h, PlayerRole role, PlaneDef def, Vector3? at, Quaternion? rot, PlayerGun.Mode gunMode)
        {
            // The old body is always removed first, and the death, out-of-bounds and cause fields
            // are cleared for the new life.
            Despawn(h);
            h.inBattle = true; h.diedAt = h.oob = -1f; h.deathCause = h.killerName = "";
            h.lastOnFoot = role == PlayerRole.Soldier;
            GameObject body;
            if (role == PlayerRole.Gunner)
            {
                body = h.gun = Spawner.SpawnPlayerGun(h.team, h.rec, gunMode);
                // A placed gun also needs rot; callers that pass a position here pass a rotation
                // with it.
                if (at.HasValue) body.transform.SetPositionAndRotation(at.Value, rot.Value);
            }
            else if (role == PlayerRole.Soldier)
            {
                var bc = BattleCatalog.I;
                // A random x within 60% of the field half-width, 12 m from the team's trench:
                // towards +z for Allies and -z for Central, facing the same way.
                float side = h.team == Team.Allies ? 1f : -1f, x = Random.Range(-0.6f, 0.6f) * bc.fieldHalfWidth, z = bc.TrenchZ(h.team) + side * 12f;
                body = h.foot = Spawner.SpawnPlayerSoldier(h.team, h.rec, at ?? new Vector3(x, BattleCatalog.TerrainHeight(x, z), z),
                                                           rot ?? Quaternion.LookRotation(new Vector3(0f, 0f, side)), h.footClass);
                // Only the local human gets the FootSoldier controller that drives the soldier and
                // the camera.
                if (h.isLocal) body.AddComponent<FootSoldier>().BeginOnGround(h);
            }
            else
            {
                body = h.plane = Plane(h.rec, def, h, at, rot);
                // Cached so Dismount can stop the guns without a lookup.
                h.guns = body.GetComponent<PlaneGuns>(); h.bay = body.GetComponent<BombBay>();
            }
            h.dmg = body.GetComponent<Damageable>();
            return body;
        }

        void Despawn(Human h)
        {
            // The controller is told before Destroy, so it can act while the body still exists.
            if (h.foot != null) { var fs = h.foot.GetComponent<FootSoldier>(); if (fs != null) fs.AboutToDie(); Destroy(h.foot); }
            if (h.plane != null) Destroy(h.plane);
            if (h.gun != null) Destroy(h.gun);
            // Every body reference is cleared, so later null checks see no body.
            h.foot = h.plane = h.gun = null; h.dmg = null; h.guns = null; h.bay = null;
        }

        // ================= bail out and back =================
        /// <summary>Out of the plane by parachute (at least FootSoldier.MinBailAltitude up); the plane flies on empty.</summary>
        public bool BailOut(Human h, SoldierClass? cls = null)
        {
            // Refused outside a round, without a plane or when already on foot; a dead plane or
            // one below MinBailAltitude above terrain is also refused.
            if (h == null || State != MatchState.Playing || h.plane == null || h.foot != null) return false;
            var p = h.plane.transform.position;
            if (h.plane.GetComponent<Damageable>().Dead || p.y - BattleCatalog.TerrainHeight(p.x, p.z) < FootSoldier.MinBailAltitude) return false;
            // On a client, true means only that the request was sent; the server answers with a
            // FootMsg that goes to ClientFoot.
            if (Client) { NetSession.I.SendBail(cls ?? SoldierClasses.Chosen); return true; }
            // The given class wins; otherwise the local choice, otherwise the class remembered for
            // this human.
            var foot = Dismount(h, cls ?? (h.isLocal ? SoldierClasses.Chosen : h.footClass));
            if (!h.isLocal) NetSession.I.ServerFoot(h, foot);
            BattleStats.RaiseFeed(h.name + " bailed out", h.team);
            return true;
        }

        GameObject Dismount(Human h, SoldierClass cls)
        {
            var plane = h.plane; var t = plane.transform;
            var pc = plane.GetComponent<PlaneController>();
            // Pilot control goes, and EmptyPlane marks the plane abandoned, so its later loss
            // counts no death.
            foreach (var c in new Component[] { plane.GetComponent<HumanPilot>(), plane.GetComponent<PlaneInput>() }) if (c != null) Destroy(c);
            if (h.guns != null) h.guns.firing = false;
            plane.AddComponent<EmptyPlane>();
            if (pc != null) pc.enabled = true;   // a remote pilot's plane is moved by the net until now
            h.footClass = cls;
            // The soldier appears 2.5 m below the plane along the plane's own up axis, upright and
            // facing the plane's heading.
            var foot = Spawner.SpawnPlayerSoldier(h.team, h.rec, t.position - t.up * 2.5f, Quaternion.Euler(0f, t.eulerAngles.y, 0f), cls);
            h.plane = null; h.guns = null; h.bay = null; h.oob = -1f;
            h.foot = foot; h.dmg = foot.GetComponent<Damageable>(); h.lastOnFoot = true;
            // The local soldier starts with the plane's velocity.
            if (h.isLocal) foot.AddComponent<FootSoldier>().Begin(h, pc != null ? pc.Velocity : Vector3.zero);
            return foot;
        }

        /// <summary>From under the canopy back into a plane, where the pilot hangs.</summary>
        public void ReturnToPlane(Human h)
        {
            if (h == null || State != MatchState.Playing || h.foot == null) return;
            if (Client) { NetSession.I.SendFootReturn(); return; }
            var t = h.foot.transform;
            // The new plane appears 5 m above the soldier on the same heading; Body despawns the
            // soldier first.
            Spawn(h, PlayerRole.Pilot, t.position + Vector3.up * 5f, Quaternion.Euler(0f, t.eulerAngles.y, 0f));
        }

        // ================= kills =================
        void OnKilled(Damageable v, Owner by)
        {
            // This part runs on clients too, so the local death screen gets its time and cause.
            foreach (var h in AllHumans())
                if (h.dmg == v)
                {
                    if (h.diedAt < 0f) h.diedAt = Time.time;
                    // A client keeps a cause it already has; only the authority writes the
                    // killer's name.
                    if (!Client || h.deathCause.Length == 0) { h.deathCause = v.LastCause; if (!Client) h.killerName = by != null ? by.playerName : ""; }
                    var fs = v.GetComponent<FootSoldier>(); if (fs != null) fs.AboutToDie();
                }
            // Everything below is authority work, and only while a round runs.
            if (Client || State != MatchState.Playing) return;

            BattleStats.Lose(v.team, v.kind);
            var vo = v.GetComponent<Owner>();
            bool victimPilot = vo != null && Records.Contains(vo.rec);
            if (victimPilot && v.GetComponent<EmptyPlane>() == null) vo.rec.deaths++;   // an abandoned plane is no death
            bool pilot = by != null && Records.Contains(by.rec);
            int pts = 0;
            // Points are the change in the killer's score across AddKill, so killing your own body
            // scores nothing.
            if (by != null && by != vo) { int was = by.score; by.AddKill(v); pts = by.score - was; }
            // Only killers with a current record move the team score; negative points lower it and
            // are labelled FRIENDLY below.
            if (pilot) score[(int)by.team] += pts;

            string vn = v.displayName.Length > 0 ? v.displayName : v.name;
            // Planes always reach the feed. Other kinds reach it when the victim held a record, or
            // when a record holder destroyed a tank or gun.
            if (v.kind == TargetKind.Plane)
                BattleStats.RaiseFeed(by != null ? by.playerName + " shot down " + vn : vn + (v.LastCause == "CRASHED" ? " crashed" : " went down"), by != null ? by.team : v.team);
            else if (victimPilot || pilot && (v.kind == TargetKind.Tank || v.kind == TargetKind.Gun))
                BattleStats.RaiseFeed(by != null ? by.playerName + (v.kind == TargetKind.Soldier ? " killed " : " destroyed ") + vn : vn + " was killed", by != null ? by.team : v.team);
            if (pilot && pts != 0)
            {
                string label = pts < 0 ? "FRIENDLY" : v.kind == TargetKind.Plane ? "PLANE" : v.kind == TargetKind.Soldier ? "INFANTRY"
                             : v.kind == TargetKind.Gun ? "GUN" : "TANK";
                // The score popup goes to the scoring human: shown directly when he is local,
                // otherwise sent over the net.
                foreach (var h in AllHumans())
                    if (h.rec == by.rec) { if (h.isLocal) BattleStats.RaiseScored(label, pts); else NetSession.I.SendScore(h, label, pts); }
            }
            if (v.kind == TargetKind.Plane) { Bailout.OnPlaneKilled(v); BotTaunts.OnPlaneKill(by, v); }
        }

        // ================= votes =================
        /// <summary>0 calls a vote to skip to the next round, 1 votes yes, 2 no.</summary>
        public void RequestVote(int action)
        {
            // A client's ballot goes to the server, which calls Vote for him.
            if (Client) NetSession.I.SendVote(action); else Vote(Local, action);
        }

        public void Vote(Human h, int action)
        {
            if (h == null || State != MatchState.Playing) return;
            // Calling a vote while one runs does nothing; ballots outside an active vote are
            // ignored.
            if (action == 0 && !VoteActive) { VoteActive = true; VoteCaller = h.name; VoteLeft = VoteSeconds; ballots.Clear(); }
            else if (action != 0 && VoteActive) ballots[h] = action;
        }

        // ================= the wire =================
        public void FillLobby(ref LobbyMsg m) { m.matchState = (byte)State; m.pick = (byte)Mathf.CeilToInt(PickRemaining); }

        public void ApplyLobby(LobbyMsg m) { State = (MatchState)m.matchState; PickRemaining = m.pick; }

        public void FillState(ref StateMsg m)
        {
            m.matchState = (byte)State; m.era = (byte)MatchRules.CurrentEra; m.mode = (byte)MatchRules.Mode;
            // In Ended, the time field carries the countdown to the next round instead of the
            // match clock.
            m.timeLeft = State == MatchState.Ended ? NextBattleIn : TimeLeft;
            m.winner = (byte)Winner; m.scoreAllies = TeamScore(Team.Allies); m.scoreCentral = TeamScore(Team.Central);
            m.lost = BattleStats.Losses;
            m.pilots = Records.Select(r => new PilotInfo { id = r.id, name = r.name, team = (byte)r.team, kills = r.kills, deaths = r.deaths,
                                                           score = r.score, human = r.isHuman, groundKills = r.groundKills }).ToArray();
            m.nextEra = (byte)MatchRules.NextEra; m.nextMode = (byte)MatchRules.NextMode; m.recordLine = RecordLine;
            // Counts are sent as bytes.
            m.voteActive = VoteActive; m.voteYes = (byte)VoteYes; m.voteNo = (byte)VoteNo; m.voteExpected = (byte)VoteExpected;
            m.voteCaller = VoteCaller; m.voteLeft = VoteLeft;
        }

        public void ApplyState(StateMsg m)
        {
            State = (MatchState)m.matchState;
            // The era is switched only when it differs, so an unchanged era is not set again.
            if ((Era)m.era != MatchRules.CurrentEra) MatchRules.SetEra((Era)m.era);
            MatchRules.Mode = (GameMode)m.mode; MatchRules.NextEra = (Era)m.nextEra; MatchRules.NextMode = (GameMode)m.nextMode;
            // Mirrors FillState's reuse of the time field.
            if (State == MatchState.Ended) NextBattleIn = m.timeLeft; else { TimeLeft = m.timeLeft; NextBattleIn = -1f; }
            Winner = (Team)m.winner; score[(int)Team.Allies] = m.scoreAllies; score[(int)Team.Central] = m.scoreCentral;
            BattleStats.Losses = m.lost;
            var pilots = m.pilots ?? new PilotInfo[0];
            // Records missing from the message are dropped; the others are updated in place, so
            // objects held elsewhere stay current.
            Records.RemoveAll(r => !pilots.Any(p => p.id == r.id));
            foreach (var p in pilots)
            {
                var r = Records.Find(x => x.id == p.id);
                if (r == null) Records.Add(r = new PilotRecord { id = p.id });
                r.name = p.name; r.team = (Team)p.team; r.kills = p.kills; r.deaths = p.deaths; r.score = p.score;
                r.isHuman = p.human; r.groundKills = p.groundKills;
            }
            // Relinks the local record by the id the server gave; if it is absent, the old one is
            // kept.
            if (Local != null) Local.rec = Records.Find(r => r.id == localRec) ?? Local.rec;
            RecordLine = m.recordLine ?? "";
            VoteActive = m.voteActive; VoteYes = m.voteYes; VoteNo = m.voteNo; VoteExpected = m.voteExpected;
            VoteCaller = m.voteCaller ?? ""; VoteLeft = m.voteLeft;
        }

        /// <summary>Client: the server made our body; build the local one that we drive.</summary>
        public GameObject ClientSpawned(SpawnedMsg m)
        {
            var h = Local;
            if (h == null) return null;
            h.team = (Team)m.team; localRec = m.recId;
            // Falls back to a fresh record when the state message has not yet listed this id.
            h.rec = Records.Find(r => r.id == m.recId) ?? new PilotRecord { id = m.recId, team = h.team, name = h.name, isHuman = true };
            var role = (PlayerRole)m.role;
            // A plane definition is looked up only for a pilot, by the catalog index the server
            // sent.
            return Body(h, role, role == PlayerRole.Pilot ? PlaneCatalog.I.planes[m.def] : null, m.pos, m.rot, PlayerGun.Mode.Client);
        }

        /// <summary>Client: the server let us bail out; our soldier leaves our plane here.</summary>
        public GameObject ClientFoot(FootMsg m)
        {
            // Null when there is no plane to leave, for example when the state changed before the
            // reply arrived.
            return Local != null && Local.plane != null ? Dismount(Local, (SoldierClass)m.cls) : null;
        }
    }
}
