using UnityEngine;

namespace WWFlyers {
    // One per joined player. Holds the persistent PilotRecord so score/kills/death survive
    // their despawn across ground<->air and aircraft switches.
    public class Human {
        public int id;                     // = NetworkConnection.ClientId
        public string name = "Pilot";
        public Team team = Team.Allies;
        public bool isLocal;               // owned by this client
        public bool isHost;                // the authoritative host
        public int planeIdx;               // selected multiplayer aircraft index
        public bool spectate;              // dead, waiting for the wave restart
        public bool wantsIn;               // spectated mid-battle: don't spawn until the next wave (round) start
        public PilotRecord rec;            // persistent score/kills/death state (server-side)

        public PlayerRole role;            // Pilot or Soldier
        public SoldierClass footClass = SoldierClass.Support;  // server-side copy
        public GameObject gun;             // the carried anti-air MG
        public GameObject foot;            // the soldier's rifle + track bits
        public bool lastOnFoot;            // foot (ground track) vs. sky (the carried gun)
        public GameObject plane;           // the plane this Human currently flies, or null
        public Damageable dmg;             // player damage (on foot)
        public PlaneGuns guns;             // plane guns (in a plane)
        public BombBay bay;                // plane bombs (in a plane)
        /// <summary>
        /// A negative sentinel is used because 0 can be a real death time.
        /// </summary>
        public float diedAt = -1f;         // for respawn delay; -1 = alive
        public string deathCause = "";     // "shot" / "plane shot out" / "crashed" / "TANK"
        public string killerName = "";     // who killed this Human last

        // interpolation target for the owning client's entities (plane, gun)
        public Vector3 tgtPos; public Quaternion tgtRot = Quaternion.identity;
        public bool inBattle;              // client: inside a running battle
        /// <summary>
        /// Like oob, this holds a start time, not a duration. It must go back to -1 once the
        /// condition ends, or the next elapsed check would measure from a stale start.
        /// </summary>
        public float oob = -1f;            // server: when this flyer first left the combat area; -1 = inside
        public float noStateSince = -1f;   // server: when this client last delivered plane state; -1 = receiving
        /// <summary>
        /// Until this is true, tgtPos and tgtRot still hold their defaults (origin and identity),
        /// so interpolating toward them would pull the entity to the world origin.
        /// </summary>
        public bool haveState;             // client: target received yet
    }
}
