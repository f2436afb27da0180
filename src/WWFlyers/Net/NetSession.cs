/*
 * Runs the game's networking on FishNet from one MonoBehaviour kept in the static I. Awake starts
 * a dedicated server when -server is on the command line; StartHost and StartClient start the
 * other modes, and each calls Stop first so only one mode is live at a time. Net adds the
 * NetworkManager once and registers every handler: On handlers run on the server for messages from
 * joined remote humans, and Get handlers run on the client once connected, with LobbyMsg as the
 * handshake exception. Each Update, a client ticks its puppets, checks the 15 s silence timeout
 * and reports its own body every 0.05 s. A server eases remote bodies towards their reports,
 * pushes the lobby when the match state changes, and streams events every frame, state every 0.25
 * s, planes every 0.05 s and units every 0.1 s to everyone in the remote map, which is keyed by
 * FishNet client id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Transporting;
using UnityEngine;

namespace WWFlyers.Net
{
    /// The game's network session, offline until a game is hosted or joined: a listen host (with the local
    /// player in it), a client, or the unattended server (-server). The host decides everything; a client
    /// flies its own body, reports it, asks for its shots and sees the rest through PuppetWorld.
    public class NetSession : MonoBehaviour
    {
        /// <summary>
        /// The one live instance. Awake removes any second copy, and OnDestroy clears this when the
        /// live instance goes.
        /// </summary>
        public static NetSession I { get; private set; }
        /// <summary>
        /// The dedicated server always listens on this port; hosts and clients are given their port
        /// by the caller.
        /// </summary>
        public const ushort Port = 7778;

        // server.cfg beside the game (dedicated server); the defaults serve offline and hosted games too
        public static int TeamSize = 8, ScoreLimit = 4000;
        public static float MatchSeconds = 600f;
        /// The seed the round's city was built with (set by whoever calls CityBuilder.Build); clients rebuild it from this.
        public static int CitySeed;
        /// <summary>
        /// The seed of the city this side last built from a StateMsg; 0 means none was built that
        /// way, so Stop only clears a city that was built here.
        /// </summary>
        static int citySeedBuilt;

        /// <summary>
        /// Raised after every lobby rebuild on the server and after every LobbyMsg on a client.
        /// </summary>
        public static event Action LobbyChanged;
        /// <summary>
        /// Raised with the reason after a client session has been stopped and the menu shown.
        /// </summary>
        public static event Action<string> ClientConnectionLost;
        /// <summary>
        /// Raised locally for every Post, and on a client for each ChatMsg the server relays.
        /// </summary>
        public static event Action<ChatMsg> ChatReceived;

        /// <summary>
        /// Set only after a start succeeds, and reset to Offline by Stop.
        /// </summary>
        public NetMode Mode { get; private set; } = NetMode.Offline;
        /// <summary>
        /// Becomes true only when a client gets its first LobbyMsg, not when the transport
        /// connects.
        /// </summary>
        public bool Connected { get; private set; }
        public bool ServerIsDedicated { get; private set; }
        public string LastError { get; private set; } = "";

        public static bool IsClientMode => I != null && I.Mode == NetMode.Client;
        public static bool IsServer => I != null && (I.Mode == NetMode.Host || I.Mode == NetMode.Dedicated);
        public static bool CommandLineServer => HasArg("-server");
        /// <summary>
        /// Seconds since the last accepted server message while a client; 0 in every other mode.
        /// </summary>
        public static float SecondsSinceServer => IsClientMode ? Time.realtimeSinceStartup - I.heard : 0f;

        /// <summary>
        /// Created on first use by Net and kept across sessions; Stop only stops its connections.
        /// </summary>
        NetworkManager nm;
        /// <summary>
        /// The local host's own player never goes in here, so a host playing alone has an empty map
        /// and ToAll sends nothing.
        /// </summary>
        readonly Dictionary<int, Human> remote = new Dictionary<int, Human>();   // connection id -> player
        /// <summary>
        /// The last lobby built on the server or received on a client; never null.
        /// </summary>
        LobbyPlayer[] lobby = new LobbyPlayer[0];
        string joinName;
        /// <summary>
        /// heard is the real time of the last accepted server message; the next* fields are
        /// real-time deadlines for the periodic sends in Update and Report.
        /// </summary>
        float heard, nextPlanes, nextUnits, nextState, nextSend;
        /// <summary>
        /// The last state-and-countdown key the lobby was pushed for; -1 forces a push on the next
        /// server frame.
        /// </summary>
        int lobbyKey = -1;

        // ---- command line (static: read from static initialisers before any object exists) ----
        static string[] seen; static List<string> args;
        /// <summary>
        /// Builds the list once and rebuilds it only when Engine.Args becomes a different array
        /// object; element 0 of the process arguments is removed before the extra arguments are
        /// appended.
        /// </summary>
        static List<string> Args()
        {
            var e = UnityEngine.Headless.Engine.Args;
            if (args == null || e != seen)
            {
                seen = e;
                args = new List<string>(Environment.GetCommandLineArgs());
                args.RemoveAt(0);
                if (e != null) args.AddRange(e);
            }
            return args;
        }
        /// <summary>
        /// Matches whole tokens only, ignoring case, so "-Server" counts and "-serverx" does not.
        /// </summary>
        public static bool HasArg(string flag) => Args().FindIndex(a => string.Equals(a, flag, StringComparison.OrdinalIgnoreCase)) >= 0;
        /// The token after the flag; "" when the flag has no value, null when it is absent.
        public static string ArgValue(string flag)
        {
            var a = Args();
            int i = a.FindIndex(x => string.Equals(x, flag, StringComparison.OrdinalIgnoreCase));
            if (i < 0) return null;
            // The next token is the value unless it looks like a flag, meaning a dash followed by
            // a letter. For example, "-port -5" gives "-5" because '5' is not a letter, while
            // "-name -server" gives "".
            return i + 1 < a.Count && !(a[i + 1].Length > 1 && a[i + 1][0] == '-' && char.IsLetter(a[i + 1][1])) ? a[i + 1] : "";
        }

        void Awake()
        {
            // Destroy(this) removes only this component from a duplicate, not its GameObject.
            if (I != null && I != this) { Destroy(this); return; }
            I = this;
            if (!CommandLineServer) return;   // the unattended server serves from the start, before anyone's Start
            ReadConfig(Path.Combine(Application.dataPath, "server.cfg"));
            // A dedicated server that cannot open its port logs the reason and quits instead of
            // running offline.
            if (!Serve(Port)) { Debug.LogError("[server] " + LastError); Application.Quit(); return; }
            Mode = NetMode.Dedicated;
            Debug.Log("[server] listening on port " + Port);
        }
        void OnDestroy()
        {
            // Removes the static subscriptions that Net added, so a destroyed instance is not
            // called by them later.
            BattleStats.Feed -= OnFeed;
            Damageable.AnyKilled -= OnKilled;
            if (I == this) { Stop(); I = null; }
        }

        /// server.cfg: "key = value" lines, # comments: team_size, match_minutes, score_limit, friendly_fire.
        static void ReadConfig(string path)
        {
            // Without the file, every setting keeps its default.
            if (!File.Exists(path)) return;
            foreach (var raw in File.ReadAllLines(path))
            {
                // Text after '#' is dropped, and a line must hold exactly one '=', so "a = b = c"
                // is skipped.
                var kv = raw.Split('#')[0].Split('=');
                if (kv.Length != 2) continue;
                string k = kv[0].Trim().ToLowerInvariant(), v = kv[1].Trim().ToLowerInvariant();
                // Only friendly_fire may be non-numeric. Unknown keys with a valid number fall
                // through every branch below and are ignored.
                if (!int.TryParse(v, out int n) && k != "friendly_fire") continue;   // a bad number keeps the default
                // team_size is at least 1, while match_minutes and score_limit are taken as given;
                // for example, match_minutes = 15 gives 900 s.
                if (k == "team_size") TeamSize = Mathf.Max(1, n);
                else if (k == "match_minutes") MatchSeconds = n * 60f;
                else if (k == "score_limit") ScoreLimit = n;
                else if (k == "friendly_fire")
                {   // batch mode keeps friendly fire in this pref (MatchRules.LoadPreferences)
                    // Any value other than 1, on, true or yes turns friendly fire off.
                    MatchRules.FriendlyFire = v == "1" || v == "on" || v == "true" || v == "yes";
                    PlayerPrefs.SetInt("ww_friendly_fire", MatchRules.FriendlyFire ? 1 : 0);
                }
            }
        }

        // ---- starting and stopping ----
        public bool StartHost(string name, ushort port)
        {
            // Stop first, so a previous session's connections, puppets and lobby are gone before
            // the server opens.
            Stop();
            if (!Serve(port)) return false;
            Mode = NetMode.Host;
            var me = MatchManager.I != null ? MatchManager.I.Local : null;
            // The host's own player takes id -1, while remote humans take their connection id.
            if (me != null) { me.name = name; me.isHost = me.isLocal = true; me.id = -1; }
            // Builds the lobby right away so the host's UI shows itself before anyone joins.
            PushLobby();
            return true;
        }

        bool Serve(ushort port)
        {
            // Serves both the host and the dedicated server; NetEvents starts recording only once
            // the port is open.
            Net();
            if (!nm.ServerManager.StartConnection(port))
            {
                LastError = Reason(nm.ServerManager.LastError, "Could not open port " + port + " - is another game using it?");
                return false;
            }
            // Cleared first so that no events from an earlier session go out to the new clients.
            NetEvents.Clear();
            NetEvents.Recording = true;
            return true;
        }

        /// <summary>
        /// Mode becomes Client only if FishNet accepts the start; the session counts as joined only
        /// when the first LobbyMsg arrives.
        /// </summary>
        public bool StartClient(string address, string name, ushort port)
        {
            Stop();
            Net();
            // Kept because JoinMsg is sent later, from the connection-state callback, once the
            // link is up.
            joinName = name;
            if (!nm.ClientManager.StartConnection(address, port))
            {
                LastError = Reason(nm.ClientManager.LastError, "Could not reach " + address + ":" + port);
                return false;
            }
            Mode = NetMode.Client;
            // Starts the silence clock, so SecondsSinceServer counts from the join attempt.
            heard = Time.realtimeSinceStartup;
            return true;
        }

        public void Stop()
        {
            // Mode goes Offline before the connections stop, so a client-stopped callback that
            // follows returns early instead of entering Lost again.
            Mode = NetMode.Offline;
            Connected = ServerIsDedicated = false;
            NetEvents.Recording = false;
            NetEvents.Clear();
            if (nm != null) { nm.ServerManager.StopConnection(true); nm.ClientManager.StopConnection(); }
            remote.Clear();
            lobby = new LobbyPlayer[0];
            lobbyKey = -1;
            PuppetWorld.Clear();
            // The city is cleared only when it was built from a server seed, leaving a city built
            // locally offline untouched.
            if (citySeedBuilt != 0) { citySeedBuilt = 0; CityBuilder.Clear(); }
        }

        /// <summary>
        /// Prefers FishNet's own error text and uses the game's message only when that is empty.
        /// </summary>
        static string Reason(string why, string fallback) => string.IsNullOrEmpty(why) ? fallback : why;

        /// The client's link is gone: back to the join page with the reason.
        void Lost(string reason)
        {
            // Only a client reacts; on a host or server a lost link is handled per connection by
            // Drop.
            if (Mode != NetMode.Client) return;
            LastError = reason;
            Stop();
            // Stop runs before the menu is shown, so the menu sees an offline session, and the
            // event fires last with the reason.
            if (MatchManager.I != null) MatchManager.I.BackToMenu();
            ClientConnectionLost?.Invoke(reason);
        }

        // ---- FishNet wiring ----
        void Net()
        {
            // Handlers are registered once for the lifetime of the component, because nm is kept.
            if (nm != null) return;
            nm = gameObject.AddComponent<NetworkManager>();
            // On the server, any remote connection that stops leaves the game through Drop.
            nm.ServerManager.OnRemoteConnectionState += (c, a) => { if (a.ConnectionState == RemoteConnectionState.Stopped) Drop(c.ClientId); };
            nm.ClientManager.OnClientConnectionState += a =>
            {
                if (Mode != NetMode.Client) return;
                // The join is sent only once the transport has started. A stop before any LobbyMsg
                // reads as a failed connect, and a stop after one reads as a lost link.
                if (a.ConnectionState == LocalConnectionState.Started) Send(new JoinMsg { name = joinName });
                else if (a.ConnectionState == LocalConnectionState.Stopped)
                    Lost(Reason(nm.ClientManager.LastError, Connected ? "Lost the link to the server." : "Could not connect to the server."));
            };

            // client -> server
            On<JoinMsg>(null, (c, m) => Join(c, m.name));
            // Applies the client's lobby choices as sent, casting the bytes back to enums, then
            // pushes the new lobby to everyone.
            On<LobbySetMsg>((h, m) => { h.team = (Team)m.team; h.planeIdx = m.plane; h.spectate = m.spectate; h.role = (PlayerRole)m.role; h.footClass = (SoldierClass)m.cls; PushLobby(); });
            On<EnterBattleMsg>((h, m) => MatchManager.I.EnterBattle(h));
            // A plane report is ignored while the human is on foot or has no plane.
            On<PlaneStateMsg>((h, m) =>
            {
                if (h.plane == null || h.foot != null) return;
                // ServerSpawned resets haveState, so the first report after a spawn snaps the body
                // into place; later reports only move the target that Follow eases towards.
                if (!h.haveState) h.plane.transform.SetPositionAndRotation(m.pos, m.rot);
                h.tgtPos = m.pos; h.tgtRot = m.rot; h.haveState = true;
                var pc = h.plane.GetComponent<PlaneController>(); if (pc != null) pc.speed = m.speed;
                if (h.guns != null) h.guns.firing = m.firing;
            });
            On<FootStateMsg>((h, m) =>
            {
                if (h.foot == null) return;
                if (!h.haveState) h.foot.transform.position = m.pos;
                h.tgtPos = m.pos; h.tgtRot = Quaternion.Euler(0f, m.yaw, 0f); h.haveState = true;
                var d = h.foot.GetComponent<Damageable>();
                // The flags are written only when they change; phase below 2 means the soldier is
                // still coming down.
                if (d != null && d.Chuting != m.phase < 2) d.Chuting = d.Immune = m.phase < 2;   // untouchable in the air, as FootSoldier
            });
            On<CrashMsg>((h, m) =>
            {
                var d = h.plane != null ? h.plane.GetComponent<Damageable>() : null;
                // The cause is "CRASHED" unless the plane has a last attacker and has lost more
                // than 0.1% of its health. For example, with maxHealth 100 and Health 99.95 the
                // threshold is 99.9, so the cause is still "CRASHED".
                if (d != null) d.Hit(9999f, null, d.LastAttacker != null && d.Health < d.maxHealth * 0.999f ? null : "CRASHED");
            });
            On<BombMsg>((h, m) => { if (h.bay != null) h.bay.Drop(); });
            On<GunStateMsg>((h, m) => { var g = Gun(h); if (g != null) g.ApplyRemote(m.yaw, m.pitch); });
            On<GunFireMsg>((h, m) => { var g = Gun(h); if (g != null) g.TryFireRemote(); });
            On<FootShotMsg>((h, m) =>
            {
                // Shots from a dead soldier, or with a zero direction that LookRotation cannot
                // use, are dropped.
                if (!Alive(h.foot) || m.dir == Vector3.zero) return;
                // Bullet speed, damage and armour come from the server's table for the soldier's
                // class; only the origin and direction come from the client.
                var st = SoldierClasses.Of(h.footClass);
                var p = Tracer.Fire(m.from, Quaternion.LookRotation(m.dir), h.foot.GetComponent<Owner>(), st.bulletSpeed, st.damage, Vector3.zero, 1.5f, 0.13f);
                if (p != null) p.armour = st.armour;
            });
            On<FootGrenadeMsg>((h, m) => { if (Alive(h.foot)) Grenade.Launch(m.from, m.vel, h.foot.GetComponent<Owner>(), false); });
            On<OrderMsg>((h, m) => TeamOrders.Issue(h, (BotOrder)m.order));
            On<ChatSendMsg>((h, m) =>
            {
                // Null or blank text is dropped, and anything longer than 120 characters is cut to
                // 120.
                string t = (m.text ?? "").Trim();
                if (t.Length == 0) return;
                if (t.Length > 120) t = t.Substring(0, 120);
                Post(h.name, 0, h.team, t);
                BotTaunts.OnHumanChat(h.name, t);
            });
            On<VoteMsg>((h, m) => MatchManager.I.Vote(h, m.action));
            On<BailMsg>((h, m) => MatchManager.I.BailOut(h, (SoldierClass)m.cls));
            On<FootReturnMsg>((h, m) => MatchManager.I.ReturnToPlane(h));

            // server -> client
            Get<LobbyMsg>(OnLobby, true);
            Get<StateMsg>(ApplyState);
            Get<PlaneSnapMsg>(m => PuppetWorld.Planes(m.planes));
            Get<UnitSnapMsg>(m => PuppetWorld.Units(m.units));
            Get<EventsMsg>(PuppetWorld.Events);
            Get<SpawnedMsg>(m => { PuppetWorld.Remove(m.entityId); MineIs(MatchManager.I.ClientSpawned(m), m.entityId, m.recId); });
            Get<FootMsg>(m => { PuppetWorld.Remove(m.entityId); MineIs(MatchManager.I.ClientFoot(m), m.entityId, 0); });
            Get<DiedMsg>(OnDied);
            Get<FeedMsg>(m => BattleStats.RaiseFeed(m.text, (Team)m.team));
            Get<ScoreMsg>(m => BattleStats.RaiseScored(m.text, m.pts));
            Get<ChatMsg>(m => ChatReceived?.Invoke(m));

            BattleStats.Feed += OnFeed;
            Damageable.AnyKilled += OnKilled;
        }

        void OnFeed(string t, Team team) { if (IsServer) ToAll(new FeedMsg { text = t, team = (byte)team }); }

        /// <summary>
        /// JoinMsg uses the raw form because its sender is not in remote yet. Every other message
        /// is dropped unless its connection has joined and a MatchManager exists.
        /// </summary>
        void On<T>(Action<Human, T> f, Action<NetworkConnection, T> raw = null) where T : struct, IBroadcast =>
            nm.ServerManager.RegisterBroadcast<T>((c, m, ch) =>
            {
                if (raw != null) raw(c, m);
                else if (remote.TryGetValue(c.ClientId, out var h) && MatchManager.I != null) f(h, m);
            }, false);

        /// <summary>
        /// Replies are ignored outside client mode, before the first LobbyMsg unless the handler is
        /// the handshake, and without a MatchManager. Each accepted reply refreshes the silence
        /// clock.
        /// </summary>
        void Get<T>(Action<T> f, bool handshake = false) where T : struct, IBroadcast =>
            nm.ClientManager.RegisterBroadcast<T>((m, ch) =>
            {
                if (Mode != NetMode.Client || !(Connected || handshake) || MatchManager.I == null) return;
                heard = Time.realtimeSinceStartup;
                f(m);
            });

        /// <summary>
        /// Does nothing unless this is a client whose FishNet client is started.
        /// </summary>
        void Send<T>(T m, Channel ch = Channel.Reliable) where T : struct, IBroadcast { if (IsClientMode && nm.IsClientStarted) nm.ClientManager.Broadcast(m, ch); }
        /// <summary>
        /// Skips the send when no remote human has joined, for example on a host playing alone.
        /// </summary>
        void ToAll<T>(T m, Channel ch = Channel.Reliable) where T : struct, IBroadcast { if (remote.Count > 0) nm.ServerManager.Broadcast(m, false, ch); }
        void To<T>(Human h, T m) where T : struct, IBroadcast
        {
            // Sends only to a joined human whose connection FishNet still lists; the host's own
            // player (id -1) never matches.
            if (IsServer && h != null && remote.ContainsKey(h.id) && nm.ServerManager.Clients.TryGetValue(h.id, out var c))
                nm.ServerManager.Broadcast(c, m, false, Channel.Reliable);
        }

        /// <summary>
        /// Null objects and objects without a Damageable count as dead.
        /// </summary>
        static bool Alive(GameObject go) { var d = go != null ? go.GetComponent<Damageable>() : null; return d != null && !d.Dead; }
        static PlayerGun Gun(Human h) => h.gun != null ? h.gun.GetComponent<PlayerGun>() : null;

        // ---- server: players joining and leaving ----
        void Join(NetworkConnection c, string name)
        {
            // A repeated join from the same connection is ignored. Names default to "Pilot" and
            // are trimmed and cut to 18 characters.
            var mm = MatchManager.I;
            if (mm == null || remote.ContainsKey(c.ClientId)) return;
            name = string.IsNullOrWhiteSpace(name) ? "Pilot" : name.Trim();
            if (name.Length > 18) name = name.Substring(0, 18);
            var h = new Human { id = c.ClientId, name = name };
            remote[c.ClientId] = h;
            mm.AddHuman(h);
            PushLobby();
            Post("", 2, Team.None, name + " joined the game.");
        }

        void Drop(int id)
        {
            // Connections that never joined have nothing to remove, so no leave message is posted
            // for them.
            if (!remote.TryGetValue(id, out var h)) return;
            remote.Remove(id);
            if (MatchManager.I != null) MatchManager.I.RemoveHuman(h);
            Post("", 2, Team.None, h.name + " left the game.");
            PushLobby();
        }

        // ---- lobby ----
        public LobbyPlayer[] GetLobbyPlayers() => lobby;

        /// Server: rebuild the lobby and send each client its own copy (its id, whether it is the host).
        public void PushLobby()
        {
            var mm = MatchManager.I;
            // Only a host or dedicated server builds the lobby; clients take theirs from LobbyMsg.
            if (!IsServer || mm == null) return;
            var list = new List<LobbyPlayer>();
            foreach (var h in mm.AllHumans())
                list.Add(new LobbyPlayer { id = h.id, name = h.name, team = (byte)h.team, plane = (byte)Mathf.Clamp(h.planeIdx, 0, 255),
                                               spectate = h.spectate, host = h.isHost, role = (byte)h.role });
            // Kept here as well so the host's own UI reads the same list through GetLobbyPlayers.
            lobby = list.ToArray();
            var m = new LobbyMsg { players = lobby, dedicated = Mode == NetMode.Dedicated, era = (byte)MatchRules.CurrentEra,
                                   mode = (byte)MatchRules.Mode, slots = (byte)MatchRules.EscortSlots, fill = MatchRules.EscortFill };
            // MatchManager adds its own part of the message before anything is sent.
            mm.FillLobby(ref m);
            // m is a struct, so each To call gets a copy carrying that client's own id.
            foreach (var h in remote.Values) { m.yourId = h.id; To(h, m); }
            LobbyChanged?.Invoke();
        }

        void OnLobby(LobbyMsg m)
        {
            var mm = MatchManager.I;
            // A missing player list becomes empty, so GetLobbyPlayers never returns null.
            lobby = m.players ?? new LobbyPlayer[0];
            ServerIsDedicated = m.dedicated;
            // The local human takes the id the server gave it and the name it joined with, and is
            // never marked as host.
            if (mm.Local != null) { mm.Local.id = m.yourId; mm.Local.name = joinName; mm.Local.isLocal = true; mm.Local.isHost = false; }
            // The era is changed only when it differs, so the same era is not set again on every
            // lobby update.
            if ((Era)m.era != MatchRules.CurrentEra) MatchRules.SetEra((Era)m.era);
            MatchRules.Mode = (GameMode)m.mode;
            MatchRules.EscortSlots = m.slots;
            MatchRules.EscortFill = m.fill;
            mm.ApplyLobby(m);
            // The first LobbyMsg completes the handshake; after it, every other Get handler lets
            // replies through.
            Connected = true;
            LobbyChanged?.Invoke();
        }

        public void SetLobbyChoice(Team team, int plane, bool spectate, PlayerRole role)
        {
            var me = MatchManager.I != null ? MatchManager.I.Local : null;
            // The local copy is updated first, so the local UI shows the choice before the server
            // confirms it.
            if (me != null) { me.team = team; me.planeIdx = plane; me.spectate = spectate; me.role = role; me.footClass = SoldierClasses.Chosen; }
            // A client sends the choice to the server, while a host or server rebuilds the lobby
            // itself.
            if (IsClientMode) Send(new LobbySetMsg { team = (byte)team, plane = (byte)Mathf.Clamp(plane, 0, 255), spectate = spectate, role = (byte)role, cls = (byte)SoldierClasses.Chosen });
            else PushLobby();
        }

        /// <summary>
        /// Only a listen host starts the match from here.
        /// </summary>
        public void HostStartMatch() { if (Mode == NetMode.Host && MatchManager.I != null) MatchManager.I.StartOnline(); }

        public void EnterBattle()
        {
            // A client asks the server, while a host or offline game enters its own local player
            // directly.
            if (IsClientMode) Send(new EnterBattleMsg());
            else if (MatchManager.I != null && MatchManager.I.Local != null) MatchManager.I.EnterBattle(MatchManager.I.Local);
        }

        // ---- client requests (the server runs them through the game's own entry points) ----
        public void SendGunFire() => Send(new GunFireMsg());
        public void SendFootShot(Vector3 from, Vector3 dir) => Send(new FootShotMsg { from = from, dir = dir });
        public void SendFootGrenade(Vector3 from, Vector3 vel) => Send(new FootGrenadeMsg { from = from, vel = vel });
        public void SendBomb() => Send(new BombMsg());
        public void SendVote(int action) => Send(new VoteMsg { action = (byte)action });
        public void SendBail(SoldierClass cls) => Send(new BailMsg { cls = (byte)cls });
        public void SendFootReturn() => Send(new FootReturnMsg());

        public static void SendOrder(BotOrder o)
        {
            // Static so UI code can call it without an instance; on a client it goes through I.
            if (IsClientMode) I.Send(new OrderMsg { order = (byte)o });
            else if (MatchManager.I != null) TeamOrders.Issue(MatchManager.I.Local, o);
        }

        public static void SendChatFromLocal(string text)
        {
            // A client sends the raw text, and the server trims and caps it before relaying it.
            if (IsClientMode) { I.Send(new ChatSendMsg { text = text }); return; }
            var me = MatchManager.I != null ? MatchManager.I.Local : null;
            if (me == null || string.IsNullOrWhiteSpace(text)) return;
            // On a host or offline game the text is posted as given, once it is not blank.
            Post(me.name, 0, me.team, text);
            BotTaunts.OnHumanChat(me.name, text);
        }

        /// The chat relay: kind 0 player, 1 bot, 2 system; to every peer and shown here.
        public static void Post(string from, int kind, Team team, string text)
        {
            // On a client, Post only raises the local event; on a server, it also relays to every
            // client and logs the line.
            var m = new ChatMsg { from = from, team = (byte)team, text = text, kind = (byte)kind };
            if (IsServer) { I.ToAll(m); Debug.Log("[chat] " + (string.IsNullOrEmpty(from) ? "" : from + ": ") + text); }
            ChatReceived?.Invoke(m);
        }

        // ---- server: what the match tells us, and what we tell the clients ----
        /// A remote human's new body exists on the server: tell its client (plane, cannon or soldier).
        public void ServerSpawned(Human h, GameObject body)
        {
            // Only remote humans are told; the host's own body gets no message.
            var d = body != null ? body.GetComponent<Damageable>() : null;
            if (d == null || h == null || !remote.ContainsKey(h.id)) return;
            // The body takes the human's record id so that snapshots name it.
            if (h.rec != null) d.recId = h.rec.id;
            var tag = body.GetComponent<PlaneTag>();
            // Cleared so the client's first report for the new body snaps it into place instead of
            // easing it.
            h.haveState = false;
            To(h, new SpawnedMsg { recId = d.recId, entityId = d.netId, pos = body.transform.position, rot = body.transform.rotation,
                                   def = (byte)(tag != null ? tag.def : 0), team = (byte)h.team, role = (byte)h.role });
        }

        public void ServerFoot(Human h, GameObject foot)
        {
            var d = foot != null ? foot.GetComponent<Damageable>() : null;
            if (d == null || h == null || !remote.ContainsKey(h.id)) return;
            if (h.rec != null) d.recId = h.rec.id;
            h.haveState = false;
            // The client is told its soldier's id and class, so it can claim the body as its own.
            To(h, new FootMsg { entityId = d.netId, cls = (byte)h.footClass });
        }

        public void SendScore(Human h, string label, int pts) => To(h, new ScoreMsg { text = label, pts = pts });

        /// <summary>
        /// Subscribed in Net, so every death on this side passes through here.
        /// </summary>
        void OnKilled(Damageable d, Owner by)
        {
            if (IsServer)
            {
                // A destroyed structure goes out as a Collapse boom event instead of a DiedMsg;
                // entities with no net id are not announced.
                if (d.kind == TargetKind.Structure) NetEvents.Boom(d.transform.position, PuppetWorld.Collapse, false);
                else if (d.netId != 0) ToAll(new DiedMsg { entityId = d.netId, cause = d.LastCause, killer = by != null ? by.playerName : "" });
            }
            else if (IsClientMode && d.kind == TargetKind.Plane && PuppetWorld.Own.TryGetValue(d.netId, out var mine) && mine == d)
            {   // our plane went in here (the server's deaths arrive as DiedMsg): report the crash
                PuppetWorld.Own.Remove(d.netId);
                Send(new CrashMsg());
            }
        }

        // ---- client: our own body ----
        static void MineIs(GameObject body, ushort id, int rec)
        {
            // Marks the body as one of ours, so later snapshots for this id only update its
            // health.
            var d = body != null ? body.GetComponent<Damageable>() : null;
            if (d == null) return;
            d.netId = id;
            // A record id of 0 leaves the existing recId in place.
            if (rec != 0) d.recId = rec;
            PuppetWorld.Own[id] = d;
        }

        void OnDied(DiedMsg m)
        {
            // A death that is not ours plays on the puppet and marks the id as recently dead.
            if (!PuppetWorld.Own.TryGetValue(m.entityId, out var d)) { PuppetWorld.Died(m.entityId); return; }
            PuppetWorld.Own.Remove(m.entityId);
            var me = MatchManager.I.Local;
            // The cause and killer are stored only when the dying body is the local human's
            // current Damageable.
            if (me != null && me.dmg == d) { me.deathCause = m.cause ?? ""; me.killerName = m.killer ?? ""; }
            if (d != null) d.Die();
        }

        // ---- the frame ----
        void Update()
        {
            float dt = Time.deltaTime, now = Time.realtimeSinceStartup;
            var mm = MatchManager.I;
            if (mm == null) return;
            if (Mode == NetMode.Client)
            {
                PuppetWorld.Tick(dt);
                // Fifteen seconds without an accepted server message ends a joined session.
                if (Connected && now - heard > 15f) { Lost("The server stopped answering."); return; }
                // The own-body report goes out every 0.05 s, which is twenty times a second.
                if (Connected && now >= nextSend) { nextSend = now + 0.05f; Report(mm.Local); }
                return;
            }
            if (!IsServer) return;
            // k = 1 - e^(-12 dt) makes the easing frame-rate independent. At 60 fps, dt is about
            // 0.0167, so k is about 0.18 and 18% of the gap closes each frame.
            float k = 1f - Mathf.Exp(-12f * dt);
            foreach (var h in remote.Values) Follow(h, dt, k);

            // The key is State × 1000 + ceil(PickRemaining). For example, state 2 with 4.3 s left
            // gives 2005, so the lobby is pushed once per whole second of the countdown and on
            // every state change.
            int key = (int)mm.State * 1000 + Mathf.CeilToInt(mm.PickRemaining);
            if (key != lobbyKey) { lobbyKey = key; PushLobby(); }
            // With no clients, events are thrown away so they do not pile up until someone joins.
            if (remote.Count == 0) { NetEvents.Clear(); return; }
            if (NetEvents.Shots.Count + NetEvents.Launches.Count + NetEvents.Booms.Count > 0)
            {
                // Events go every frame on the reliable channel and are cleared once sent.
                ToAll(new EventsMsg { shots = NetEvents.Shots.ToArray(), launches = NetEvents.Launches.ToArray(), booms = NetEvents.Booms.ToArray() });
                NetEvents.Clear();
            }
            // The match state goes four times a second on the unreliable channel.
            if (now >= nextState) { nextState = now + 0.25f; ToAll(State(mm), Channel.Unreliable); }
            // Planes are sent every 0.05 s and ground units every 0.1 s, each on its own clock.
            bool planes = now >= nextPlanes, units = now >= nextUnits;
            if (planes) nextPlanes = now + 0.05f;
            if (units) nextUnits = now + 0.1f;
            if (planes || units) Snapshot(planes, units);
        }

        /// Client: our body's state for the server's copy of it.
        void Report(Human me)
        {
            if (me == null) return;
            // Only one report is sent per tick: a live soldier first, then a live plane, then a
            // manned cannon.
            if (Alive(me.foot))
            {
                var fs = me.foot.GetComponent<FootSoldier>();
                if (fs != null) Send(new FootStateMsg { pos = me.foot.transform.position, yaw = fs.Yaw, phase = fs.NetPhase }, Channel.Unreliable);
            }
            else if (Alive(me.plane))
            {
                var t = me.plane.transform;
                var pc = me.plane.GetComponent<PlaneController>();
                var g = me.plane.GetComponent<PlaneGuns>();
                Send(new PlaneStateMsg { pos = t.position, rot = t.rotation, speed = pc != null ? pc.speed : 0f, firing = g != null && g.firing }, Channel.Unreliable);
            }
            else if (me.gun != null && PlayerGun.Local != null)
                Send(new GunStateMsg { yaw = PlayerGun.Local.Yaw, pitch = PlayerGun.Local.Pitch }, Channel.Unreliable);
        }

        /// Server: move a client's body towards what its client reports (the plane flies on between reports).
        static void Follow(Human h, float dt, float k)
        {
            // Nothing moves until the client has reported this body at least once.
            if (!h.haveState) return;
            Transform t;
            if (h.foot != null) t = h.foot.transform;
            else if (h.plane != null)
            {
                t = h.plane.transform;
                var pc = h.plane.GetComponent<PlaneController>();
                // The plane's own controller is switched off so it does not fight the reports. The
                // target moves ahead along the reported heading at the reported speed; for
                // example, 80 at dt 0.02 moves it 1.6 units each frame.
                if (pc != null) { pc.enabled = false; h.tgtPos += h.tgtRot * Vector3.forward * (pc.speed * dt); }
            }
            else return;
            t.SetPositionAndRotation(Vector3.Lerp(t.position, h.tgtPos, k), Quaternion.Slerp(t.rotation, h.tgtRot, k));
        }

        void Snapshot(bool planes, bool units)
        {
            var pl = new List<PlaneEnt>(); var un = new List<UnitEnt>();
            foreach (var d in Damageable.All)
            {
                // Dead entities and entities without a net id are left out of every snapshot.
                if (d == null || d.Dead || d.netId == 0) continue;
                var t = d.transform;
                var o = d.GetComponent<Owner>();
                // The record id comes from the Damageable if set, otherwise from its Owner's
                // record, otherwise 0.
                int rec = d.recId != 0 ? d.recId : o != null && o.rec != null ? o.rec.id : 0;
                // Health is scaled to 0–255 and rounded up, so any remaining health shows as at
                // least 1. For example, 1 of 300 gives ceil(0.85) = 1.
                byte hp = (byte)Mathf.Clamp(Mathf.CeilToInt(d.Health / d.maxHealth * 255f), 0, 255);
                if (d.kind == TargetKind.Plane)
                {
                    if (!planes) continue;
                    var tag = d.GetComponent<PlaneTag>(); var pc = d.GetComponent<PlaneController>();
                    pl.Add(new PlaneEnt { rec = rec, id = d.netId, team = (byte)d.team, def = (byte)(tag != null ? tag.def : 0), skin = (byte)(tag != null ? tag.skin : 0),
                                          hp = hp, pos = t.position, rot = t.rotation, speed = pc != null ? pc.speed : 0f });
                }
                else if (units && (d.kind == TargetKind.Tank || d.kind == TargetKind.Gun || d.kind == TargetKind.Soldier))
                {
                    byte kind, pitch = 0;
                    if (d.kind == TargetKind.Soldier)
                    {
                        var sk = d.GetComponent<SoldierKind>();
                        // PuppetWorld.MakeUnit subtracts Soldier + 1 again to recover the class
                        // type.
                        kind = (byte)(PuppetWorld.Soldier + 1 + (sk != null ? sk.type : SoldierClasses.BotInfantry));
                        // For soldiers, the pitch byte carries a chute or grace flag instead of an
                        // angle.
                        pitch = d.Chuting ? Paratrooper.NetChuting : d.Immune ? Paratrooper.NetGrace : (byte)0;
                    }
                    else if (d.kind == TargetKind.Gun)
                    {
                        kind = PuppetWorld.Gun;
                        // The barrel pitch is clamped to 0–90 degrees and truncated to a whole
                        // byte.
                        var bt = d.GetComponent<BarrelTilt>(); if (bt != null) pitch = (byte)Mathf.Clamp(bt.pitch, 0f, 90f);
                    }
                    else kind = d.GetComponent<TransportMark>() != null ? PuppetWorld.Transport : PuppetWorld.Tank;
                    // The yaw is packed into 16 bits. For example, 90° gives 16383.75, cast to
                    // 16383, which Units decodes as about 89.99°.
                    un.Add(new UnitEnt { rec = rec, id = d.netId, kind = kind, team = (byte)d.team, pos = t.position,
                                         yaw = (ushort)(Mathf.Repeat(t.eulerAngles.y, 360f) / 360f * 65535f), hp = hp, pitch = pitch });
                }
            }
            // Empty arrays are still sent, because they advance the client's snapshot clock, and
            // puppets left out of the arrays are then dropped.
            if (planes) ToAll(new PlaneSnapMsg { planes = pl.ToArray() }, Channel.Unreliable);
            if (units) ToAll(new UnitSnapMsg { units = un.ToArray() }, Channel.Unreliable);
        }

        /// The match as the clients see it: MatchManager fills its part, this the world's (sky, road, city, raid).
        static StateMsg State(MatchManager mm)
        {
            var e = EscortDirector.Info;
            // The city seed is 0 when no city root exists, which makes clients clear their city.
            var m = new StateMsg { sky = (byte)(Night.On ? Night.SkyIndex : 0), roadSeed = BattleRoad.Seed, citySeed = CityBuilder.Root != null ? CitySeed : 0,
                                   escortPhase = (byte)(e.active ? 1 : 0), bombersAlive = (byte)e.bombersAlive, bombersTotal = (byte)e.bombersTotal,
                                   buildingsDown = (ushort)e.buildingsDown, buildingsTotal = (ushort)e.buildingsTotal };
            mm.FillState(ref m);
            return m;
        }

        void ApplyState(StateMsg m)
        {
            MatchManager.I.ApplyState(m);
            // Night is switched on only when the sky index matches Night.SkyIndex; 0 means day.
            Night.Set(m.sky == Night.SkyIndex);
            // The road and city are rebuilt only when their seed changes, so repeated state
            // messages cost nothing; a city seed of 0 clears the city.
            if (m.roadSeed != BattleRoad.Seed) BattleRoad.Generate(m.roadSeed);
            if (m.citySeed != citySeedBuilt)
            {
                citySeedBuilt = m.citySeed;
                if (m.citySeed != 0) CityBuilder.Build(m.citySeed); else CityBuilder.Clear();
            }
            var e = EscortDirector.Info;   // escortPhase: 0 no raid, 1 raid on
            // The copy is changed field by field and written back as a whole in the next line.
            e.active = m.escortPhase != 0; e.bombersAlive = m.bombersAlive; e.bombersTotal = m.bombersTotal;
            e.buildingsDown = m.buildingsDown; e.buildingsTotal = m.buildingsTotal;
            EscortDirector.Info = e;
        }
    }
}
