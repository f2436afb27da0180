using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers.Net
{
    /// Marks a prefab: which plane this is, so clients can find and rebuild it (NetJoin).
    /// skin = server-chosen variant of that plane (NetPaint), applied on every client.
    public class PlaneTag : MonoBehaviour { public int def; public int skin; }

    /// ushort id -> existing Damageable, for server commands and state messages.
    public static class NetEntities
    {
        static ushort next = 1;
        static readonly Dictionary<ushort, Damageable> byId = new Dictionary<ushort, Damageable>();

        /// First id the server streams for objects registered after the handshake (planes it soon picks up).
        public static ushort NextId => next == 0 ? (ushort)1 : next;

        public static void Assign(Damageable d)
        {
            if (d == null) return;
            // After 65535 the ushort counter wraps to 0. Skipping 0 means it is never handed out,
            // though old ids are then reused and overwrite their entries.
            if (next == 0) next = 1;
            d.netId = next++;
            byId[d.netId] = d;
        }
        public static Damageable Get(ushort id)
        { byId.TryGetValue(id, out var d); if (d == null) byId.Remove(id); return d; }
        /// <summary>
        /// The counter is not reset, so ids keep climbing.
        /// </summary>
        public static void Clear() => byId.Clear();
    }

    /// Server buffers what weapons spawned this frame; NetLink drains it into Snapshot.Evs.
    public static class NetEvents
    {
        public static bool Recording;
        public static readonly List<ShotEv>   Shots    = new List<ShotEv>();
        public static readonly List<LaunchEv> Launches = new List<LaunchEv>();
        public static readonly List<BoomEv>   Booms    = new List<BoomEv>();

        public static void Shot(Vector3 from, Vector3 velocity, float width, ushort src = 0)
        {
            // The check runs before adding, so up to 201 shots are kept; extra shots this frame
            // are silently dropped.
            if (!Recording || Shots.Count > 200) return;
            Shots.Add(new ShotEv { from = from, dir = velocity.normalized,
                                   speed = velocity.magnitude,
                                   width = (byte)Mathf.Clamp(width * 100f, 1, 255), src = src });
        }

        public static void Launch(Vector3 from, Vector3 vel, byte kind, ushort src = 0)
        {
            if (!Recording || Launches.Count > 100) return;
            Launches.Add(new LaunchEv { from = from, vel = vel, kind = kind, src = src });
        }

        public static void Boom(Vector3 pos, byte kind, bool fire, byte team = 0)
        {
            if (!Recording || Booms.Count > 100) return;
            Booms.Add(new BoomEv { pos = pos, kind = kind, fire = fire, team = team });
        }

        public static void Clear() { Shots.Clear(); Launches.Clear(); Booms.Clear(); }
    }
}
