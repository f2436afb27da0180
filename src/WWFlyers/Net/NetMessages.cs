using FishNet.Broadcast;
using UnityEngine;

namespace WWFlyers.Net
{
    // Wire messages, fields in the order GeneratedSerializers writes them. Enums travel as bytes.

    // ---- client -> server ----
    /// First message after connecting: the player's name.
    public struct JoinMsg : IBroadcast { public string name; }
    /// Lobby choice: team, plane index (255 = random), spectate, PlayerRole, SoldierClass.
    public struct LobbySetMsg : IBroadcast { public byte team, plane; public bool spectate; public byte role, cls; }
    public struct StartMatchMsg : IBroadcast { }
    public struct EnterBattleMsg : IBroadcast { }
    /// The owner's plane each tick.
    public struct PlaneStateMsg : IBroadcast { public Vector3 pos; public Quaternion rot; public float speed; public bool firing; }
    public struct BombMsg : IBroadcast { }
    public struct CrashMsg : IBroadcast { }
    public struct ChatSendMsg : IBroadcast { public string text; }
    /// A gunner's cannon aim.
    public struct GunStateMsg : IBroadcast { public float yaw, pitch; }
    /// <summary>
    /// order is a BotOrder.
    /// </summary>
    public struct OrderMsg : IBroadcast { public byte order; }
    /// 0 = call a skip vote, 1 = yes, 2 = no.
    public struct VoteMsg : IBroadcast { public byte action; }
    public struct GunFireMsg : IBroadcast { }
    public struct BailMsg : IBroadcast { public byte cls; }
    /// The owner's foot soldier; phase 0 falling, 1 chute, 2 ground.
    public struct FootStateMsg : IBroadcast { public Vector3 pos; public float yaw; public byte phase; }
    /// <summary>
    /// A zero dir is ignored by the server.
    /// </summary>
    public struct FootShotMsg : IBroadcast { public Vector3 from, dir; }
    public struct FootGrenadeMsg : IBroadcast { public Vector3 from, vel; }
    public struct FootReturnMsg : IBroadcast { }

    // ---- server -> client(s) ----
    /// The lobby as one client sees it.
    public struct LobbyMsg : IBroadcast
    {
        /// <summary>
        /// yourId is rewritten for each client before sending. The rest of the message is the same
        /// for every client.
        /// </summary>
        public LobbyPlayer[] players; public byte matchState; public int yourId; public bool youAreHost, dedicated;
        public byte era, mode, slots; public bool fill; public byte pick;
    }
    public struct LobbyPlayer : IBroadcast { public int id; public string name; public byte team, plane; public bool spectate, host; public byte role; }
    /// The match state, sent to all.
    public struct StateMsg : IBroadcast
    {
        public byte matchState, era, sky; public float timeLeft; public byte winner; public int scoreAllies, scoreCentral;
        /// <summary>
        /// citySeed 0 means no city, and the client clears its own.
        /// </summary>
        public int[] lost; public PilotInfo[] pilots; public byte mode; public int citySeed; public float escortProgress;
        /// <summary>
        /// escortPhase is 0 with no raid and 1 during a raid.
        /// </summary>
        public byte bombersAlive, bombersTotal, escortPhase; public ushort buildingsDown, buildingsTotal; public bool siren;
        public byte nextEra, nextMode; public string recordLine; public int roadSeed;
        public bool voteActive; public byte voteYes, voteNo, voteExpected; public string voteCaller; public float voteLeft;
    }
    public struct PilotInfo : IBroadcast { public int id; public string name; public byte team; public int kills, deaths, score; public bool human; public int groundKills; }
    public struct PlaneSnapMsg : IBroadcast { public PlaneEnt[] planes; }
    public struct PlaneEnt : IBroadcast
    { public int rec; public ushort id; public byte team, def, skin, hp; public Vector3 pos; public Quaternion rot; public float speed; }
    public struct UnitSnapMsg : IBroadcast { public UnitEnt[] units; }
    public struct UnitEnt : IBroadcast
    { public int rec; public ushort id; public byte kind, team; public Vector3 pos; public ushort yaw; public byte hp, pitch; }
    /// One frame's weapon events (NetEvents).
    public struct EventsMsg : IBroadcast { public ShotEv[] shots; public LaunchEv[] launches; public BoomEv[] booms; }
    public struct ShotEv : IBroadcast { public Vector3 from, dir; public float speed; public byte width; public ushort src; }
    public struct LaunchEv : IBroadcast { public Vector3 from, vel; public byte kind; public ushort src; }
    public struct BoomEv : IBroadcast { public Vector3 pos; public byte kind; public bool fire; public byte team; }
    /// To the owner: its body exists.
    public struct SpawnedMsg : IBroadcast { public int recId; public ushort entityId; public Vector3 pos; public Quaternion rot; public byte def, team, role; }
    /// <summary>
    /// killer is empty when no Owner made the kill.
    /// </summary>
    public struct DiedMsg : IBroadcast { public ushort entityId; public string cause, killer; }
    /// To the owner after a bail: its foot soldier.
    public struct FootMsg : IBroadcast { public ushort entityId; public byte cls; }
    public struct FeedMsg : IBroadcast { public string text; public byte team; }
    /// <summary>
    /// kind is 0 for a player, 1 for a bot and 2 for a system line.
    /// </summary>
    public struct ChatMsg : IBroadcast { public string from; public byte team; public string text; public byte kind; }
    /// To one client: a points popup.
    public struct ScoreMsg : IBroadcast { public string text; public int pts; }
}
