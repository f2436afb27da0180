/*
 * Converts each WWFlyers.Net message and record type to bytes and back for FishNet. At load, Unity
 * runs each InitializeOnce, which hands one write delegate per type to GenericWriter<T> and one
 * read delegate per type to GenericReader<T>, so FishNet's generic write and read paths can find
 * them. Each writer emits fields in a fixed order with no names or tags, and the matching reader
 * consumes them in exactly that order. Any field added, removed, retyped or reordered on one side
 * must be mirrored on the other side and on every peer, or every later field is misread. Arrays
 * are passed to WriteArray and ReadArrayAllocated, which rely on the element registrations.
 */
using FishNet.CodeGenerating;
using FishNet.Managing.Object;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Object.Synchronizing.Internal;
using FishNet.Serializing;
using FishNet.Serializing.Helping;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FishNet.Serializing.Generated
{
    /// <summary>
    /// Holds one write method per wire type. Because of the this parameter, each is also an
    /// extension method, so writer.write_WWFlyers_Net_JoinMsg(msg) works as well as the generic
    /// path.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static class GeneratedWriters___Internal
    {
        /// <summary>
        /// Unity calls this once on load with no caller in code. It must run before any of these
        /// types is written through GenericWriter&lt;T&gt;, because until then no delegate is
        /// stored for them.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethodAttribute]
        private static void InitializeOnce()
        {
            // Order among these lines does not matter: the lambdas call the methods below
            // directly, and element writers are only looked up when an array is actually written,
            // long after this method has finished.
            GenericWriter<WWFlyers.Net.JoinMsg>.SetWrite((writer, value) => write_WWFlyers_Net_JoinMsg(writer, value));
            GenericWriter<WWFlyers.Net.LobbySetMsg>.SetWrite((writer, value) => write_WWFlyers_Net_LobbySetMsg(writer, value));
            GenericWriter<WWFlyers.Net.StartMatchMsg>.SetWrite((writer, value) => write_WWFlyers_Net_StartMatchMsg(writer, value));
            GenericWriter<WWFlyers.Net.EnterBattleMsg>.SetWrite((writer, value) => write_WWFlyers_Net_EnterBattleMsg(writer, value));
            GenericWriter<WWFlyers.Net.PlaneStateMsg>.SetWrite((writer, value) => write_WWFlyers_Net_PlaneStateMsg(writer, value));
            GenericWriter<WWFlyers.Net.BombMsg>.SetWrite((writer, value) => write_WWFlyers_Net_BombMsg(writer, value));
            GenericWriter<WWFlyers.Net.CrashMsg>.SetWrite((writer, value) => write_WWFlyers_Net_CrashMsg(writer, value));
            GenericWriter<WWFlyers.Net.ChatSendMsg>.SetWrite((writer, value) => write_WWFlyers_Net_ChatSendMsg(writer, value));
            GenericWriter<WWFlyers.Net.GunStateMsg>.SetWrite((writer, value) => write_WWFlyers_Net_GunStateMsg(writer, value));
            GenericWriter<WWFlyers.Net.OrderMsg>.SetWrite((writer, value) => write_WWFlyers_Net_OrderMsg(writer, value));
            GenericWriter<WWFlyers.Net.VoteMsg>.SetWrite((writer, value) => write_WWFlyers_Net_VoteMsg(writer, value));
            GenericWriter<WWFlyers.Net.GunFireMsg>.SetWrite((writer, value) => write_WWFlyers_Net_GunFireMsg(writer, value));
            GenericWriter<WWFlyers.Net.BailMsg>.SetWrite((writer, value) => write_WWFlyers_Net_BailMsg(writer, value));
            GenericWriter<WWFlyers.Net.FootStateMsg>.SetWrite((writer, value) => write_WWFlyers_Net_FootStateMsg(writer, value));
            GenericWriter<WWFlyers.Net.FootShotMsg>.SetWrite((writer, value) => write_WWFlyers_Net_FootShotMsg(writer, value));
            GenericWriter<WWFlyers.Net.FootGrenadeMsg>.SetWrite((writer, value) => write_WWFlyers_Net_FootGrenadeMsg(writer, value));
            GenericWriter<WWFlyers.Net.FootReturnMsg>.SetWrite((writer, value) => write_WWFlyers_Net_FootReturnMsg(writer, value));
            GenericWriter<WWFlyers.Net.LobbyMsg>.SetWrite((writer, value) => write_WWFlyers_Net_LobbyMsg(writer, value));
            GenericWriter<WWFlyers.Net.LobbyPlayer>.SetWrite((writer, value) => write_WWFlyers_Net_LobbyPlayer(writer, value));
            // Array types get their own registration apart from their element type. The array
            // delegate forwards to WriteArray, which in turn needs the LobbyPlayer element writer
            // from the line above.
            GenericWriter<WWFlyers.Net.LobbyPlayer[]>.SetWrite((writer, value) => write_WWFlyers_Net_LobbyPlayer_Array(writer, value));
            GenericWriter<WWFlyers.Net.StateMsg>.SetWrite((writer, value) => write_WWFlyers_Net_StateMsg(writer, value));
            // Plain int arrays are registered here because StateMsg.lost travels as one.
            GenericWriter<int[]>.SetWrite((writer, value) => write_System_Int32_Array(writer, value));
            GenericWriter<WWFlyers.Net.PilotInfo>.SetWrite((writer, value) => write_WWFlyers_Net_PilotInfo(writer, value));
            GenericWriter<WWFlyers.Net.PilotInfo[]>.SetWrite((writer, value) => write_WWFlyers_Net_PilotInfo_Array(writer, value));
            GenericWriter<WWFlyers.Net.PlaneSnapMsg>.SetWrite((writer, value) => write_WWFlyers_Net_PlaneSnapMsg(writer, value));
            GenericWriter<WWFlyers.Net.PlaneEnt>.SetWrite((writer, value) => write_WWFlyers_Net_PlaneEnt(writer, value));
            GenericWriter<WWFlyers.Net.PlaneEnt[]>.SetWrite((writer, value) => write_WWFlyers_Net_PlaneEnt_Array(writer, value));
            GenericWriter<WWFlyers.Net.UnitSnapMsg>.SetWrite((writer, value) => write_WWFlyers_Net_UnitSnapMsg(writer, value));
            GenericWriter<WWFlyers.Net.UnitEnt>.SetWrite((writer, value) => write_WWFlyers_Net_UnitEnt(writer, value));
            GenericWriter<WWFlyers.Net.UnitEnt[]>.SetWrite((writer, value) => write_WWFlyers_Net_UnitEnt_Array(writer, value));
            GenericWriter<WWFlyers.Net.EventsMsg>.SetWrite((writer, value) => write_WWFlyers_Net_EventsMsg(writer, value));
            GenericWriter<WWFlyers.Net.ShotEv>.SetWrite((writer, value) => write_WWFlyers_Net_ShotEv(writer, value));
            GenericWriter<WWFlyers.Net.ShotEv[]>.SetWrite((writer, value) => write_WWFlyers_Net_ShotEv_Array(writer, value));
            GenericWriter<WWFlyers.Net.LaunchEv>.SetWrite((writer, value) => write_WWFlyers_Net_LaunchEv(writer, value));
            GenericWriter<WWFlyers.Net.LaunchEv[]>.SetWrite((writer, value) => write_WWFlyers_Net_LaunchEv_Array(writer, value));
            GenericWriter<WWFlyers.Net.BoomEv>.SetWrite((writer, value) => write_WWFlyers_Net_BoomEv(writer, value));
            GenericWriter<WWFlyers.Net.BoomEv[]>.SetWrite((writer, value) => write_WWFlyers_Net_BoomEv_Array(writer, value));
            GenericWriter<WWFlyers.Net.SpawnedMsg>.SetWrite((writer, value) => write_WWFlyers_Net_SpawnedMsg(writer, value));
            GenericWriter<WWFlyers.Net.DiedMsg>.SetWrite((writer, value) => write_WWFlyers_Net_DiedMsg(writer, value));
            GenericWriter<WWFlyers.Net.FootMsg>.SetWrite((writer, value) => write_WWFlyers_Net_FootMsg(writer, value));
            GenericWriter<WWFlyers.Net.FeedMsg>.SetWrite((writer, value) => write_WWFlyers_Net_FeedMsg(writer, value));
            GenericWriter<WWFlyers.Net.ChatMsg>.SetWrite((writer, value) => write_WWFlyers_Net_ChatMsg(writer, value));
            GenericWriter<WWFlyers.Net.ScoreMsg>.SetWrite((writer, value) => write_WWFlyers_Net_ScoreMsg(writer, value));
        }
        /// <summary>
        /// The whole message is one string; the reader restores it with ReadStringAllocated, which
        /// gives a new string instance on each read.
        /// </summary>
        public static void write_WWFlyers_Net_JoinMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.JoinMsg value)
        {
            writer.WriteString(value.name);
        }
        /// <summary>
        /// Four unpacked bytes and one boolean, in the order team, plane, spectate, role, cls.
        /// Unpacked bytes are written as a single byte each, so any value 0 to 255 round-trips
        /// unchanged. Moving spectate after role here without moving it in the reader would make
        /// role be read from the boolean's byte.
        /// </summary>
        public static void write_WWFlyers_Net_LobbySetMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.LobbySetMsg value)
        {
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteUInt8Unpacked(value.plane);
            writer.WriteBoolean(value.spectate);
            writer.WriteUInt8Unpacked(value.role);
            writer.WriteUInt8Unpacked(value.cls);
        }
        /// <summary>
        /// Writes nothing: the message carries no fields, so its type alone is the information. The
        /// matching reader consumes no bytes and returns a fresh instance. EnterBattleMsg, BombMsg,
        /// CrashMsg, GunFireMsg and FootReturnMsg follow the same pattern.
        /// </summary>
        public static void write_WWFlyers_Net_StartMatchMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.StartMatchMsg value)
        {
        }
        public static void write_WWFlyers_Net_EnterBattleMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.EnterBattleMsg value)
        {
        }
        /// <summary>
        /// The position goes out as a full Vector3, but WriteQuaternion32 packs the rotation into
        /// 32 bits, so the receiver gets back a rotation close to, not identical to, the one sent.
        /// speed and firing follow in that order.
        /// </summary>
        public static void write_WWFlyers_Net_PlaneStateMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.PlaneStateMsg value)
        {
            writer.WriteVector3(value.pos);
            writer.WriteQuaternion32(value.rot);
            writer.WriteSingle(value.speed);
            writer.WriteBoolean(value.firing);
        }
        public static void write_WWFlyers_Net_BombMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.BombMsg value)
        {
        }
        public static void write_WWFlyers_Net_CrashMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.CrashMsg value)
        {
        }
        /// <summary>
        /// A single string and nothing else; a null or empty text is handled by FishNet's string
        /// writer, not here.
        /// </summary>
        public static void write_WWFlyers_Net_ChatSendMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.ChatSendMsg value)
        {
            writer.WriteString(value.text);
        }
        /// <summary>
        /// yaw is written before pitch. Both are floats, so swapping the order on only one side
        /// would not break parsing but would silently swap the two angles.
        /// </summary>
        public static void write_WWFlyers_Net_GunStateMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.GunStateMsg value)
        {
            writer.WriteSingle(value.yaw);
            writer.WriteSingle(value.pitch);
        }
        /// <summary>
        /// One byte. Values above 255 cannot be represented because the field is a byte on both
        /// ends.
        /// </summary>
        public static void write_WWFlyers_Net_OrderMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.OrderMsg value)
        {
            writer.WriteUInt8Unpacked(value.order);
        }
        /// <summary>
        /// One byte, sent the same way as OrderMsg.order.
        /// </summary>
        public static void write_WWFlyers_Net_VoteMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.VoteMsg value)
        {
            writer.WriteUInt8Unpacked(value.action);
        }
        public static void write_WWFlyers_Net_GunFireMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.GunFireMsg value)
        {
        }
        /// <summary>
        /// One byte. It has the same width as the cls byte at the end of LobbySetMsg and in
        /// FootMsg.
        /// </summary>
        public static void write_WWFlyers_Net_BailMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.BailMsg value)
        {
            writer.WriteUInt8Unpacked(value.cls);
        }
        /// <summary>
        /// The position is a full Vector3, yaw is a float and phase is one byte. Here the yaw is a
        /// float, whereas UnitEnt sends its yaw as a 16-bit whole number.
        /// </summary>
        public static void write_WWFlyers_Net_FootStateMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootStateMsg value)
        {
            writer.WriteVector3(value.pos);
            writer.WriteSingle(value.yaw);
            writer.WriteUInt8Unpacked(value.phase);
        }
        /// <summary>
        /// Two Vector3 values, with from written before dir. Both share the same type, so the order
        /// is the only thing that tells them apart on the receiving side.
        /// </summary>
        public static void write_WWFlyers_Net_FootShotMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootShotMsg value)
        {
            writer.WriteVector3(value.from);
            writer.WriteVector3(value.dir);
        }
        /// <summary>
        /// from is written before vel, with the same shape and ordering rule as FootShotMsg.
        /// </summary>
        public static void write_WWFlyers_Net_FootGrenadeMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootGrenadeMsg value)
        {
            writer.WriteVector3(value.from);
            writer.WriteVector3(value.vel);
        }
        public static void write_WWFlyers_Net_FootReturnMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootReturnMsg value)
        {
        }
        /// <summary>
        /// The players array is written first, so the receiver has to read its count and every
        /// LobbyPlayer before it reaches matchState. The scalar fields after it therefore have no
        /// fixed byte offset. yourId and youAreHost are per-message values, so each recipient can
        /// be sent its own copy of this message.
        /// </summary>
        public static void write_WWFlyers_Net_LobbyMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.LobbyMsg value)
        {
            // This is a direct call rather than a GenericWriter lookup. The effect is the same,
            // because the array method just forwards to WriteArray.
            write_WWFlyers_Net_LobbyPlayer_Array(writer, value.players);
            writer.WriteUInt8Unpacked(value.matchState);
            writer.WriteInt32(value.yourId);
            writer.WriteBoolean(value.youAreHost);
            writer.WriteBoolean(value.dedicated);
            writer.WriteUInt8Unpacked(value.era);
            writer.WriteUInt8Unpacked(value.mode);
            writer.WriteUInt8Unpacked(value.slots);
            writer.WriteBoolean(value.fill);
            writer.WriteUInt8Unpacked(value.pick);
        }
        /// <summary>
        /// WriteArray calls this once per element through GenericWriter&lt;LobbyPlayer&gt;. The
        /// variable-length name sits second, so team, plane and the later fields shift with the
        /// name's length.
        /// </summary>
        public static void write_WWFlyers_Net_LobbyPlayer(this FishNet.Serializing.Writer writer, WWFlyers.Net.LobbyPlayer value)
        {
            writer.WriteInt32(value.id);
            writer.WriteString(value.name);
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteUInt8Unpacked(value.plane);
            writer.WriteBoolean(value.spectate);
            writer.WriteBoolean(value.host);
            writer.WriteUInt8Unpacked(value.role);
        }
        /// <summary>
        /// WriteArray writes the element count and then each element through the registered
        /// LobbyPlayer writer. The reader's ReadArrayAllocated expects exactly that layout.
        /// </summary>
        public static void write_WWFlyers_Net_LobbyPlayer_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.LobbyPlayer[] value)
        {
            writer.WriteArray<WWFlyers.Net.LobbyPlayer>(value);
        }
        /// <summary>
        /// This is the largest message, with 28 fields. Two arrays (lost and pilots) and two
        /// strings (recordLine and voteCaller) sit in the middle, so every field after the first
        /// array can only be located by parsing all the fields before it. Any edit here must be
        /// repeated line for line in read_WWFlyers_Net_StateMsg.
        /// </summary>
        public static void write_WWFlyers_Net_StateMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.StateMsg value)
        {
            writer.WriteUInt8Unpacked(value.matchState);
            writer.WriteUInt8Unpacked(value.era);
            writer.WriteUInt8Unpacked(value.sky);
            writer.WriteSingle(value.timeLeft);
            writer.WriteUInt8Unpacked(value.winner);
            // Both scores are full Int32 values, while winner just above them is a single byte.
            writer.WriteInt32(value.scoreAllies);
            writer.WriteInt32(value.scoreCentral);
            // A length-counted int array, written through write_System_Int32_Array.
            write_System_Int32_Array(writer, value.lost);
            // A length-counted array of PilotInfo; each element is written by
            // write_WWFlyers_Net_PilotInfo through WriteArray.
            write_WWFlyers_Net_PilotInfo_Array(writer, value.pilots);
            writer.WriteUInt8Unpacked(value.mode);
            writer.WriteInt32(value.citySeed);
            writer.WriteSingle(value.escortProgress);
            // bombersAlive and bombersTotal are bytes, so each is limited to 0 to 255.
            // buildingsDown and buildingsTotal below are UInt16 and can reach 65535.
            writer.WriteUInt8Unpacked(value.bombersAlive);
            writer.WriteUInt8Unpacked(value.bombersTotal);
            writer.WriteUInt8Unpacked(value.escortPhase);
            writer.WriteUInt16(value.buildingsDown);
            writer.WriteUInt16(value.buildingsTotal);
            writer.WriteBoolean(value.siren);
            writer.WriteUInt8Unpacked(value.nextEra);
            writer.WriteUInt8Unpacked(value.nextMode);
            // A variable-length string in mid-message; roadSeed and the vote fields after it shift
            // with the string's length.
            writer.WriteString(value.recordLine);
            writer.WriteInt32(value.roadSeed);
            writer.WriteBoolean(value.voteActive);
            writer.WriteUInt8Unpacked(value.voteYes);
            writer.WriteUInt8Unpacked(value.voteNo);
            writer.WriteUInt8Unpacked(value.voteExpected);
            // The second string in this message. The vote counters just before it are bytes, so
            // each is limited to 255.
            writer.WriteString(value.voteCaller);
            writer.WriteSingle(value.voteLeft);
        }
        /// <summary>
        /// WriteArray&lt;int&gt; writes the count and then each int through the writer FishNet
        /// already registers for int.
        /// </summary>
        public static void write_System_Int32_Array(this FishNet.Serializing.Writer writer, int[] value)
        {
            writer.WriteArray<int>(value);
        }
        /// <summary>
        /// Called once per element from the PilotInfo array. groundKills comes last, after the
        /// boolean human, and not next to kills.
        /// </summary>
        public static void write_WWFlyers_Net_PilotInfo(this FishNet.Serializing.Writer writer, WWFlyers.Net.PilotInfo value)
        {
            writer.WriteInt32(value.id);
            writer.WriteString(value.name);
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteInt32(value.kills);
            writer.WriteInt32(value.deaths);
            writer.WriteInt32(value.score);
            writer.WriteBoolean(value.human);
            writer.WriteInt32(value.groundKills);
        }
        /// <summary>
        /// The array wrapper used by StateMsg.pilots, with the same count-then-elements layout as
        /// the other arrays.
        /// </summary>
        public static void write_WWFlyers_Net_PilotInfo_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.PilotInfo[] value)
        {
            writer.WriteArray<WWFlyers.Net.PilotInfo>(value);
        }
        /// <summary>
        /// The message is nothing but the planes array; an empty array still writes its count, so
        /// the receiver can tell it apart from an absent message.
        /// </summary>
        public static void write_WWFlyers_Net_PlaneSnapMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.PlaneSnapMsg value)
        {
            write_WWFlyers_Net_PlaneEnt_Array(writer, value.planes);
        }
        /// <summary>
        /// rec is an Int32 and id is a UInt16, so id can only take values from 0 to 65535. team,
        /// def, skin and hp are one byte each (hp 0 to 255). The rotation is packed to 32 bits like
        /// in PlaneStateMsg.
        /// </summary>
        public static void write_WWFlyers_Net_PlaneEnt(this FishNet.Serializing.Writer writer, WWFlyers.Net.PlaneEnt value)
        {
            writer.WriteInt32(value.rec);
            writer.WriteUInt16(value.id);
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteUInt8Unpacked(value.def);
            writer.WriteUInt8Unpacked(value.skin);
            writer.WriteUInt8Unpacked(value.hp);
            writer.WriteVector3(value.pos);
            // The rotation is lossy in the same way as PlaneStateMsg.rot.
            writer.WriteQuaternion32(value.rot);
            writer.WriteSingle(value.speed);
        }
        /// <summary>
        /// Called from PlaneSnapMsg. WriteArray writes the count and then each PlaneEnt through the
        /// registered element writer.
        /// </summary>
        public static void write_WWFlyers_Net_PlaneEnt_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.PlaneEnt[] value)
        {
            writer.WriteArray<WWFlyers.Net.PlaneEnt>(value);
        }
        /// <summary>
        /// As with PlaneSnapMsg, the message is a single array.
        /// </summary>
        public static void write_WWFlyers_Net_UnitSnapMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.UnitSnapMsg value)
        {
            write_WWFlyers_Net_UnitEnt_Array(writer, value.units);
        }
        /// <summary>
        /// yaw is a UInt16 and pitch is one byte, not floats as in FootStateMsg, so both arrive as
        /// whole numbers. hp is written between yaw and pitch, and the reader keeps that same
        /// order; putting pitch next to yaw on one side only would make hp and pitch trade values.
        /// </summary>
        public static void write_WWFlyers_Net_UnitEnt(this FishNet.Serializing.Writer writer, WWFlyers.Net.UnitEnt value)
        {
            writer.WriteInt32(value.rec);
            writer.WriteUInt16(value.id);
            writer.WriteUInt8Unpacked(value.kind);
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteVector3(value.pos);
            writer.WriteUInt16(value.yaw);
            writer.WriteUInt8Unpacked(value.hp);
            writer.WriteUInt8Unpacked(value.pitch);
        }
        /// <summary>
        /// Count first, then each UnitEnt through its registered writer.
        /// </summary>
        public static void write_WWFlyers_Net_UnitEnt_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.UnitEnt[] value)
        {
            writer.WriteArray<WWFlyers.Net.UnitEnt>(value);
        }
        /// <summary>
        /// Three arrays back to back. Each carries its own count, which is how the reader knows
        /// where shots end and launches begin. If shots is [a, b] and launches is empty, the stream
        /// holds the count 2, two ShotEv, the count 0, and then the booms count.
        /// </summary>
        public static void write_WWFlyers_Net_EventsMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.EventsMsg value)
        {
            write_WWFlyers_Net_ShotEv_Array(writer, value.shots);
            write_WWFlyers_Net_LaunchEv_Array(writer, value.launches);
            write_WWFlyers_Net_BoomEv_Array(writer, value.booms);
        }
        /// <summary>
        /// src is a UInt16, the same width as the entity ids in PlaneEnt and UnitEnt. width is a
        /// single byte. from and dir are both Vector3, so only their order tells them apart.
        /// </summary>
        public static void write_WWFlyers_Net_ShotEv(this FishNet.Serializing.Writer writer, WWFlyers.Net.ShotEv value)
        {
            writer.WriteVector3(value.from);
            writer.WriteVector3(value.dir);
            writer.WriteSingle(value.speed);
            writer.WriteUInt8Unpacked(value.width);
            writer.WriteUInt16(value.src);
        }
        /// <summary>
        /// Count first, then each ShotEv.
        /// </summary>
        public static void write_WWFlyers_Net_ShotEv_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.ShotEv[] value)
        {
            writer.WriteArray<WWFlyers.Net.ShotEv>(value);
        }
        /// <summary>
        /// kind is one byte and src a UInt16. They follow the two vectors in the same order as in
        /// the reader.
        /// </summary>
        public static void write_WWFlyers_Net_LaunchEv(this FishNet.Serializing.Writer writer, WWFlyers.Net.LaunchEv value)
        {
            writer.WriteVector3(value.from);
            writer.WriteVector3(value.vel);
            writer.WriteUInt8Unpacked(value.kind);
            writer.WriteUInt16(value.src);
        }
        /// <summary>
        /// Count first, then each LaunchEv.
        /// </summary>
        public static void write_WWFlyers_Net_LaunchEv_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.LaunchEv[] value)
        {
            writer.WriteArray<WWFlyers.Net.LaunchEv>(value);
        }
        /// <summary>
        /// Position, then kind, fire and team. A boolean between two bytes means fire and team must
        /// keep this order on both sides.
        /// </summary>
        public static void write_WWFlyers_Net_BoomEv(this FishNet.Serializing.Writer writer, WWFlyers.Net.BoomEv value)
        {
            writer.WriteVector3(value.pos);
            writer.WriteUInt8Unpacked(value.kind);
            writer.WriteBoolean(value.fire);
            writer.WriteUInt8Unpacked(value.team);
        }
        /// <summary>
        /// Count first, then each BoomEv.
        /// </summary>
        public static void write_WWFlyers_Net_BoomEv_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.BoomEv[] value)
        {
            writer.WriteArray<WWFlyers.Net.BoomEv>(value);
        }
        /// <summary>
        /// recId (Int32) and entityId (UInt16) match the rec/id width pairing used in PlaneEnt. The
        /// rotation is packed to 32 bits, so it is approximate on arrival.
        /// </summary>
        public static void write_WWFlyers_Net_SpawnedMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.SpawnedMsg value)
        {
            writer.WriteInt32(value.recId);
            writer.WriteUInt16(value.entityId);
            writer.WriteVector3(value.pos);
            writer.WriteQuaternion32(value.rot);
            writer.WriteUInt8Unpacked(value.def);
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteUInt8Unpacked(value.role);
        }
        /// <summary>
        /// One 16-bit id followed by two strings. Because cause and killer are both strings,
        /// swapping them on one side only would still parse cleanly but would exchange their
        /// meanings.
        /// </summary>
        public static void write_WWFlyers_Net_DiedMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.DiedMsg value)
        {
            writer.WriteUInt16(value.entityId);
            writer.WriteString(value.cause);
            writer.WriteString(value.killer);
        }
        /// <summary>
        /// A 16-bit id followed by a one-byte cls.
        /// </summary>
        public static void write_WWFlyers_Net_FootMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootMsg value)
        {
            writer.WriteUInt16(value.entityId);
            writer.WriteUInt8Unpacked(value.cls);
        }
        /// <summary>
        /// The text comes first and the team byte after it, so the byte's position depends on the
        /// string's length.
        /// </summary>
        public static void write_WWFlyers_Net_FeedMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FeedMsg value)
        {
            writer.WriteString(value.text);
            writer.WriteUInt8Unpacked(value.team);
        }
        /// <summary>
        /// from and text are both strings separated by the team byte. Reordering either string on
        /// one side only would not break parsing; it would just swap who spoke and what was said.
        /// kind is the final byte.
        /// </summary>
        public static void write_WWFlyers_Net_ChatMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.ChatMsg value)
        {
            writer.WriteString(value.from);
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteString(value.text);
            writer.WriteUInt8Unpacked(value.kind);
        }
        /// <summary>
        /// The text string comes first, then pts as an Int32.
        /// </summary>
        public static void write_WWFlyers_Net_ScoreMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.ScoreMsg value)
        {
            writer.WriteString(value.text);
            writer.WriteInt32(value.pts);
        }
    }
    /// <summary>
    /// Mirror of GeneratedWriters___Internal: one read method per wire type. Each consumes exactly
    /// the bytes its writer produced, in the same order.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static class GeneratedReaders___Internal
    {
        /// <summary>
        /// Unity runs this once on load. It has to have run before any of these types is received,
        /// or GenericReader&lt;T&gt; holds no delegate for them.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethodAttribute]
        private static void InitializeOnce()
        {
            // As with the writers, registration order is irrelevant, because element readers are
            // looked up only when an array is read.
            GenericReader<WWFlyers.Net.JoinMsg>.SetRead((reader) => read_WWFlyers_Net_JoinMsg(reader));
            GenericReader<WWFlyers.Net.LobbySetMsg>.SetRead((reader) => read_WWFlyers_Net_LobbySetMsg(reader));
            GenericReader<WWFlyers.Net.StartMatchMsg>.SetRead((reader) => read_WWFlyers_Net_StartMatchMsg(reader));
            GenericReader<WWFlyers.Net.EnterBattleMsg>.SetRead((reader) => read_WWFlyers_Net_EnterBattleMsg(reader));
            GenericReader<WWFlyers.Net.PlaneStateMsg>.SetRead((reader) => read_WWFlyers_Net_PlaneStateMsg(reader));
            GenericReader<WWFlyers.Net.BombMsg>.SetRead((reader) => read_WWFlyers_Net_BombMsg(reader));
            GenericReader<WWFlyers.Net.CrashMsg>.SetRead((reader) => read_WWFlyers_Net_CrashMsg(reader));
            GenericReader<WWFlyers.Net.ChatSendMsg>.SetRead((reader) => read_WWFlyers_Net_ChatSendMsg(reader));
            GenericReader<WWFlyers.Net.GunStateMsg>.SetRead((reader) => read_WWFlyers_Net_GunStateMsg(reader));
            GenericReader<WWFlyers.Net.OrderMsg>.SetRead((reader) => read_WWFlyers_Net_OrderMsg(reader));
            GenericReader<WWFlyers.Net.VoteMsg>.SetRead((reader) => read_WWFlyers_Net_VoteMsg(reader));
            GenericReader<WWFlyers.Net.GunFireMsg>.SetRead((reader) => read_WWFlyers_Net_GunFireMsg(reader));
            GenericReader<WWFlyers.Net.BailMsg>.SetRead((reader) => read_WWFlyers_Net_BailMsg(reader));
            GenericReader<WWFlyers.Net.FootStateMsg>.SetRead((reader) => read_WWFlyers_Net_FootStateMsg(reader));
            GenericReader<WWFlyers.Net.FootShotMsg>.SetRead((reader) => read_WWFlyers_Net_FootShotMsg(reader));
            GenericReader<WWFlyers.Net.FootGrenadeMsg>.SetRead((reader) => read_WWFlyers_Net_FootGrenadeMsg(reader));
            GenericReader<WWFlyers.Net.FootReturnMsg>.SetRead((reader) => read_WWFlyers_Net_FootReturnMsg(reader));
            GenericReader<WWFlyers.Net.LobbyMsg>.SetRead((reader) => read_WWFlyers_Net_LobbyMsg(reader));
            GenericReader<WWFlyers.Net.LobbyPlayer>.SetRead((reader) => read_WWFlyers_Net_LobbyPlayer(reader));
            // This array registration depends on the element reader above when ReadArrayAllocated
            // runs.
            GenericReader<WWFlyers.Net.LobbyPlayer[]>.SetRead((reader) => read_WWFlyers_Net_LobbyPlayer_Array(reader));
            GenericReader<WWFlyers.Net.StateMsg>.SetRead((reader) => read_WWFlyers_Net_StateMsg(reader));
            GenericReader<int[]>.SetRead((reader) => read_System_Int32_Array(reader));
            GenericReader<WWFlyers.Net.PilotInfo>.SetRead((reader) => read_WWFlyers_Net_PilotInfo(reader));
            GenericReader<WWFlyers.Net.PilotInfo[]>.SetRead((reader) => read_WWFlyers_Net_PilotInfo_Array(reader));
            GenericReader<WWFlyers.Net.PlaneSnapMsg>.SetRead((reader) => read_WWFlyers_Net_PlaneSnapMsg(reader));
            GenericReader<WWFlyers.Net.PlaneEnt>.SetRead((reader) => read_WWFlyers_Net_PlaneEnt(reader));
            GenericReader<WWFlyers.Net.PlaneEnt[]>.SetRead((reader) => read_WWFlyers_Net_PlaneEnt_Array(reader));
            GenericReader<WWFlyers.Net.UnitSnapMsg>.SetRead((reader) => read_WWFlyers_Net_UnitSnapMsg(reader));
            GenericReader<WWFlyers.Net.UnitEnt>.SetRead((reader) => read_WWFlyers_Net_UnitEnt(reader));
            GenericReader<WWFlyers.Net.UnitEnt[]>.SetRead((reader) => read_WWFlyers_Net_UnitEnt_Array(reader));
            GenericReader<WWFlyers.Net.EventsMsg>.SetRead((reader) => read_WWFlyers_Net_EventsMsg(reader));
            GenericReader<WWFlyers.Net.ShotEv>.SetRead((reader) => read_WWFlyers_Net_ShotEv(reader));
            GenericReader<WWFlyers.Net.ShotEv[]>.SetRead((reader) => read_WWFlyers_Net_ShotEv_Array(reader));
            GenericReader<WWFlyers.Net.LaunchEv>.SetRead((reader) => read_WWFlyers_Net_LaunchEv(reader));
            GenericReader<WWFlyers.Net.LaunchEv[]>.SetRead((reader) => read_WWFlyers_Net_LaunchEv_Array(reader));
            GenericReader<WWFlyers.Net.BoomEv>.SetRead((reader) => read_WWFlyers_Net_BoomEv(reader));
            GenericReader<WWFlyers.Net.BoomEv[]>.SetRead((reader) => read_WWFlyers_Net_BoomEv_Array(reader));
            GenericReader<WWFlyers.Net.SpawnedMsg>.SetRead((reader) => read_WWFlyers_Net_SpawnedMsg(reader));
            GenericReader<WWFlyers.Net.DiedMsg>.SetRead((reader) => read_WWFlyers_Net_DiedMsg(reader));
            GenericReader<WWFlyers.Net.FootMsg>.SetRead((reader) => read_WWFlyers_Net_FootMsg(reader));
            GenericReader<WWFlyers.Net.FeedMsg>.SetRead((reader) => read_WWFlyers_Net_FeedMsg(reader));
            GenericReader<WWFlyers.Net.ChatMsg>.SetRead((reader) => read_WWFlyers_Net_ChatMsg(reader));
            GenericReader<WWFlyers.Net.ScoreMsg>.SetRead((reader) => read_WWFlyers_Net_ScoreMsg(reader));
        }
        /// <summary>
        /// Builds a new JoinMsg and fills name. ReadStringAllocated allocates a new string for
        /// every message received.
        /// </summary>
        public static WWFlyers.Net.JoinMsg read_WWFlyers_Net_JoinMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.JoinMsg value = new WWFlyers.Net.JoinMsg();
            value.name = reader.ReadStringAllocated();
            return value;
        }
        /// <summary>
        /// The fields are read in the exact order written: team, plane, spectate, role, cls.
        /// </summary>
        public static WWFlyers.Net.LobbySetMsg read_WWFlyers_Net_LobbySetMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.LobbySetMsg value = new WWFlyers.Net.LobbySetMsg();
            value.team = reader.ReadUInt8Unpacked();
            value.plane = reader.ReadUInt8Unpacked();
            value.spectate = reader.ReadBoolean();
            value.role = reader.ReadUInt8Unpacked();
            value.cls = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// Reads no bytes: the writer sent none, so the type itself is the whole message.
        /// </summary>
        public static WWFlyers.Net.StartMatchMsg read_WWFlyers_Net_StartMatchMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.StartMatchMsg value = new WWFlyers.Net.StartMatchMsg();
            return value;
        }
        public static WWFlyers.Net.EnterBattleMsg read_WWFlyers_Net_EnterBattleMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.EnterBattleMsg value = new WWFlyers.Net.EnterBattleMsg();
            return value;
        }
        /// <summary>
        /// The rotation comes back from 32 packed bits, so it is close to, not identical to, the
        /// sender's value.
        /// </summary>
        public static WWFlyers.Net.PlaneStateMsg read_WWFlyers_Net_PlaneStateMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.PlaneStateMsg value = new WWFlyers.Net.PlaneStateMsg();
            value.pos = reader.ReadVector3();
            value.rot = reader.ReadQuaternion32();
            value.speed = reader.ReadSingle();
            value.firing = reader.ReadBoolean();
            return value;
        }
        /// <summary>
        /// Like StartMatchMsg, nothing is consumed from the reader.
        /// </summary>
        public static WWFlyers.Net.BombMsg read_WWFlyers_Net_BombMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.BombMsg value = new WWFlyers.Net.BombMsg();
            return value;
        }
        /// <summary>
        /// Another empty message: it returns a fresh instance and reads nothing.
        /// </summary>
        public static WWFlyers.Net.CrashMsg read_WWFlyers_Net_CrashMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.CrashMsg value = new WWFlyers.Net.CrashMsg();
            return value;
        }
        /// <summary>
        /// A single string, newly allocated per read.
        /// </summary>
        public static WWFlyers.Net.ChatSendMsg read_WWFlyers_Net_ChatSendMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.ChatSendMsg value = new WWFlyers.Net.ChatSendMsg();
            value.text = reader.ReadStringAllocated();
            return value;
        }
        /// <summary>
        /// yaw is read before pitch, matching the writer.
        /// </summary>
        public static WWFlyers.Net.GunStateMsg read_WWFlyers_Net_GunStateMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.GunStateMsg value = new WWFlyers.Net.GunStateMsg();
            value.yaw = reader.ReadSingle();
            value.pitch = reader.ReadSingle();
            return value;
        }
        /// <summary>
        /// One byte, 0 to 255.
        /// </summary>
        public static WWFlyers.Net.OrderMsg read_WWFlyers_Net_OrderMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.OrderMsg value = new WWFlyers.Net.OrderMsg();
            value.order = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// One byte, mirroring write_WWFlyers_Net_VoteMsg.
        /// </summary>
        public static WWFlyers.Net.VoteMsg read_WWFlyers_Net_VoteMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.VoteMsg value = new WWFlyers.Net.VoteMsg();
            value.action = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// Empty: no bytes are read.
        /// </summary>
        public static WWFlyers.Net.GunFireMsg read_WWFlyers_Net_GunFireMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.GunFireMsg value = new WWFlyers.Net.GunFireMsg();
            return value;
        }
        /// <summary>
        /// One byte for cls.
        /// </summary>
        public static WWFlyers.Net.BailMsg read_WWFlyers_Net_BailMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.BailMsg value = new WWFlyers.Net.BailMsg();
            value.cls = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// Vector3, then float, then byte, in the writer's order.
        /// </summary>
        public static WWFlyers.Net.FootStateMsg read_WWFlyers_Net_FootStateMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.FootStateMsg value = new WWFlyers.Net.FootStateMsg();
            value.pos = reader.ReadVector3();
            value.yaw = reader.ReadSingle();
            value.phase = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// from is read before dir; both are Vector3.
        /// </summary>
        public static WWFlyers.Net.FootShotMsg read_WWFlyers_Net_FootShotMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.FootShotMsg value = new WWFlyers.Net.FootShotMsg();
            value.from = reader.ReadVector3();
            value.dir = reader.ReadVector3();
            return value;
        }
        /// <summary>
        /// from is read before vel; both are Vector3.
        /// </summary>
        public static WWFlyers.Net.FootGrenadeMsg read_WWFlyers_Net_FootGrenadeMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.FootGrenadeMsg value = new WWFlyers.Net.FootGrenadeMsg();
            value.from = reader.ReadVector3();
            value.vel = reader.ReadVector3();
            return value;
        }
        /// <summary>
        /// Empty: it returns a fresh instance and reads nothing.
        /// </summary>
        public static WWFlyers.Net.FootReturnMsg read_WWFlyers_Net_FootReturnMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.FootReturnMsg value = new WWFlyers.Net.FootReturnMsg();
            return value;
        }
        /// <summary>
        /// The players array has to be consumed first, because the writer put it first. Only after
        /// its count and all its elements have been read does the stream reach the matchState byte.
        /// </summary>
        public static WWFlyers.Net.LobbyMsg read_WWFlyers_Net_LobbyMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.LobbyMsg value = new WWFlyers.Net.LobbyMsg();
            value.players = read_WWFlyers_Net_LobbyPlayer_Array(reader);
            value.matchState = reader.ReadUInt8Unpacked();
            value.yourId = reader.ReadInt32();
            value.youAreHost = reader.ReadBoolean();
            value.dedicated = reader.ReadBoolean();
            value.era = reader.ReadUInt8Unpacked();
            value.mode = reader.ReadUInt8Unpacked();
            value.slots = reader.ReadUInt8Unpacked();
            value.fill = reader.ReadBoolean();
            value.pick = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// ReadArrayAllocated calls this once per element through GenericReader&lt;LobbyPlayer&gt;.
        /// name gets a newly allocated string.
        /// </summary>
        public static WWFlyers.Net.LobbyPlayer read_WWFlyers_Net_LobbyPlayer(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.LobbyPlayer value = new WWFlyers.Net.LobbyPlayer();
            value.id = reader.ReadInt32();
            value.name = reader.ReadStringAllocated();
            value.team = reader.ReadUInt8Unpacked();
            value.plane = reader.ReadUInt8Unpacked();
            value.spectate = reader.ReadBoolean();
            value.host = reader.ReadBoolean();
            value.role = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// ReadArrayAllocated reads the count and then that many elements, returning a newly
        /// allocated array on each call.
        /// </summary>
        public static WWFlyers.Net.LobbyPlayer[] read_WWFlyers_Net_LobbyPlayer_Array(this FishNet.Serializing.Reader reader)
        {
            return reader.ReadArrayAllocated<WWFlyers.Net.LobbyPlayer>();
        }
        /// <summary>
        /// All 28 fields are read in the writer's exact order. A mismatch anywhere, such as reading
        /// a UInt16 where a byte was written, shifts every later field, and the vote fields near
        /// the end are the first to show wrong values.
        /// </summary>
        public static WWFlyers.Net.StateMsg read_WWFlyers_Net_StateMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.StateMsg value = new WWFlyers.Net.StateMsg();
            value.matchState = reader.ReadUInt8Unpacked();
            value.era = reader.ReadUInt8Unpacked();
            value.sky = reader.ReadUInt8Unpacked();
            value.timeLeft = reader.ReadSingle();
            value.winner = reader.ReadUInt8Unpacked();
            value.scoreAllies = reader.ReadInt32();
            value.scoreCentral = reader.ReadInt32();
            // Reads the count-prefixed int array that the writer placed right after scoreCentral.
            value.lost = read_System_Int32_Array(reader);
            value.pilots = read_WWFlyers_Net_PilotInfo_Array(reader);
            value.mode = reader.ReadUInt8Unpacked();
            value.citySeed = reader.ReadInt32();
            value.escortProgress = reader.ReadSingle();
            value.bombersAlive = reader.ReadUInt8Unpacked();
            value.bombersTotal = reader.ReadUInt8Unpacked();
            value.escortPhase = reader.ReadUInt8Unpacked();
            value.buildingsDown = reader.ReadUInt16();
            value.buildingsTotal = reader.ReadUInt16();
            value.siren = reader.ReadBoolean();
            value.nextEra = reader.ReadUInt8Unpacked();
            value.nextMode = reader.ReadUInt8Unpacked();
            // recordLine comes back as a newly allocated string; the fields after it depend on its
            // length having been consumed exactly.
            value.recordLine = reader.ReadStringAllocated();
            value.roadSeed = reader.ReadInt32();
            value.voteActive = reader.ReadBoolean();
            value.voteYes = reader.ReadUInt8Unpacked();
            value.voteNo = reader.ReadUInt8Unpacked();
            value.voteExpected = reader.ReadUInt8Unpacked();
            value.voteCaller = reader.ReadStringAllocated();
            value.voteLeft = reader.ReadSingle();
            return value;
        }
        /// <summary>
        /// Count first, then that many ints, returned as a new array.
        /// </summary>
        public static int[] read_System_Int32_Array(this FishNet.Serializing.Reader reader)
        {
            return reader.ReadArrayAllocated<int>();
        }
        /// <summary>
        /// Fields are read in the same order the writer uses, with groundKills last.
        /// </summary>
        public static WWFlyers.Net.PilotInfo read_WWFlyers_Net_PilotInfo(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.PilotInfo value = new WWFlyers.Net.PilotInfo();
            value.id = reader.ReadInt32();
            value.name = reader.ReadStringAllocated();
            value.team = reader.ReadUInt8Unpacked();
            value.kills = reader.ReadInt32();
            value.deaths = reader.ReadInt32();
            value.score = reader.ReadInt32();
            value.human = reader.ReadBoolean();
            value.groundKills = reader.ReadInt32();
            return value;
        }
        /// <summary>
        /// A new PilotInfo array on each call, with each element built by
        /// read_WWFlyers_Net_PilotInfo.
        /// </summary>
        public static WWFlyers.Net.PilotInfo[] read_WWFlyers_Net_PilotInfo_Array(this FishNet.Serializing.Reader reader)
        {
            return reader.ReadArrayAllocated<WWFlyers.Net.PilotInfo>();
        }
        /// <summary>
        /// Wraps a single array read.
        /// </summary>
        public static WWFlyers.Net.PlaneSnapMsg read_WWFlyers_Net_PlaneSnapMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.PlaneSnapMsg value = new WWFlyers.Net.PlaneSnapMsg();
            value.planes = read_WWFlyers_Net_PlaneEnt_Array(reader);
            return value;
        }
        /// <summary>
        /// id comes back as a UInt16 and the rotation from 32 packed bits, mirroring
        /// write_WWFlyers_Net_PlaneEnt.
        /// </summary>
        public static WWFlyers.Net.PlaneEnt read_WWFlyers_Net_PlaneEnt(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.PlaneEnt value = new WWFlyers.Net.PlaneEnt();
            value.rec = reader.ReadInt32();
            value.id = reader.ReadUInt16();
            value.team = reader.ReadUInt8Unpacked();
            value.def = reader.ReadUInt8Unpacked();
            value.skin = reader.ReadUInt8Unpacked();
            value.hp = reader.ReadUInt8Unpacked();
            value.pos = reader.ReadVector3();
            value.rot = reader.ReadQuaternion32();
            value.speed = reader.ReadSingle();
            return value;
        }
        /// <summary>
        /// Count first, then each PlaneEnt.
        /// </summary>
        public static WWFlyers.Net.PlaneEnt[] read_WWFlyers_Net_PlaneEnt_Array(this FishNet.Serializing.Reader reader)
        {
            return reader.ReadArrayAllocated<WWFlyers.Net.PlaneEnt>();
        }
        /// <summary>
        /// Wraps a single array read.
        /// </summary>
        public static WWFlyers.Net.UnitSnapMsg read_WWFlyers_Net_UnitSnapMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.UnitSnapMsg value = new WWFlyers.Net.UnitSnapMsg();
            value.units = read_WWFlyers_Net_UnitEnt_Array(reader);
            return value;
        }
        /// <summary>
        /// yaw (UInt16), then hp, then pitch (byte), in the same interleaved order the writer uses.
        /// </summary>
        public static WWFlyers.Net.UnitEnt read_WWFlyers_Net_UnitEnt(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.UnitEnt value = new WWFlyers.Net.UnitEnt();
            value.rec = reader.ReadInt32();
            value.id = reader.ReadUInt16();
            value.kind = reader.ReadUInt8Unpacked();
            value.team = reader.ReadUInt8Unpacked();
            value.pos = reader.ReadVector3();
            value.yaw = reader.ReadUInt16();
            value.hp = reader.ReadUInt8Unpacked();
            value.pitch = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// Count first, then each UnitEnt.
        /// </summary>
        public static WWFlyers.Net.UnitEnt[] read_WWFlyers_Net_UnitEnt_Array(this FishNet.Serializing.Reader reader)
        {
            return reader.ReadArrayAllocated<WWFlyers.Net.UnitEnt>();
        }
        /// <summary>
        /// The three arrays are read in the writer's order: shots, launches, then booms. Each
        /// array's own count marks where the next one begins.
        /// </summary>
        public static WWFlyers.Net.EventsMsg read_WWFlyers_Net_EventsMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.EventsMsg value = new WWFlyers.Net.EventsMsg();
            value.shots = read_WWFlyers_Net_ShotEv_Array(reader);
            value.launches = read_WWFlyers_Net_LaunchEv_Array(reader);
            value.booms = read_WWFlyers_Net_BoomEv_Array(reader);
            return value;
        }
        /// <summary>
        /// Two Vector3 values, a float, a byte, then the UInt16 src.
        /// </summary>
        public static WWFlyers.Net.ShotEv read_WWFlyers_Net_ShotEv(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.ShotEv value = new WWFlyers.Net.ShotEv();
            value.from = reader.ReadVector3();
            value.dir = reader.ReadVector3();
            value.speed = reader.ReadSingle();
            value.width = reader.ReadUInt8Unpacked();
            value.src = reader.ReadUInt16();
            return value;
        }
        /// <summary>
        /// Count first, then each ShotEv.
        /// </summary>
        public static WWFlyers.Net.ShotEv[] read_WWFlyers_Net_ShotEv_Array(this FishNet.Serializing.Reader reader)
        {
            return reader.ReadArrayAllocated<WWFlyers.Net.ShotEv>();
        }
        /// <summary>
        /// Two Vector3 values, then the kind byte, then the UInt16 src.
        /// </summary>
        public static WWFlyers.Net.LaunchEv read_WWFlyers_Net_LaunchEv(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.LaunchEv value = new WWFlyers.Net.LaunchEv();
            value.from = reader.ReadVector3();
            value.vel = reader.ReadVector3();
            value.kind = reader.ReadUInt8Unpacked();
            value.src = reader.ReadUInt16();
            return value;
        }
        /// <summary>
        /// Count first, then each LaunchEv.
        /// </summary>
        public static WWFlyers.Net.LaunchEv[] read_WWFlyers_Net_LaunchEv_Array(this FishNet.Serializing.Reader reader)
        {
            return reader.ReadArrayAllocated<WWFlyers.Net.LaunchEv>();
        }
        /// <summary>
        /// Position, kind, fire, team, matching the writer.
        /// </summary>
        public static WWFlyers.Net.BoomEv read_WWFlyers_Net_BoomEv(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.BoomEv value = new WWFlyers.Net.BoomEv();
            value.pos = reader.ReadVector3();
            value.kind = reader.ReadUInt8Unpacked();
            value.fire = reader.ReadBoolean();
            value.team = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// Count first, then each BoomEv.
        /// </summary>
        public static WWFlyers.Net.BoomEv[] read_WWFlyers_Net_BoomEv_Array(this FishNet.Serializing.Reader reader)
        {
            return reader.ReadArrayAllocated<WWFlyers.Net.BoomEv>();
        }
        /// <summary>
        /// recId, entityId, the position, the 32-bit packed rotation, then three bytes, in the
        /// writer's order.
        /// </summary>
        public static WWFlyers.Net.SpawnedMsg read_WWFlyers_Net_SpawnedMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.SpawnedMsg value = new WWFlyers.Net.SpawnedMsg();
            value.recId = reader.ReadInt32();
            value.entityId = reader.ReadUInt16();
            value.pos = reader.ReadVector3();
            value.rot = reader.ReadQuaternion32();
            value.def = reader.ReadUInt8Unpacked();
            value.team = reader.ReadUInt8Unpacked();
            value.role = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// cause is read before killer; since both are strings, only this order keeps them apart.
        /// </summary>
        public static WWFlyers.Net.DiedMsg read_WWFlyers_Net_DiedMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.DiedMsg value = new WWFlyers.Net.DiedMsg();
            value.entityId = reader.ReadUInt16();
            value.cause = reader.ReadStringAllocated();
            value.killer = reader.ReadStringAllocated();
            return value;
        }
        /// <summary>
        /// A 16-bit id, then the cls byte.
        /// </summary>
        public static WWFlyers.Net.FootMsg read_WWFlyers_Net_FootMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.FootMsg value = new WWFlyers.Net.FootMsg();
            value.entityId = reader.ReadUInt16();
            value.cls = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// The text string is read first and then the team byte.
        /// </summary>
        public static WWFlyers.Net.FeedMsg read_WWFlyers_Net_FeedMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.FeedMsg value = new WWFlyers.Net.FeedMsg();
            value.text = reader.ReadStringAllocated();
            value.team = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// from, team, text, kind, in writer order. The two strings are told apart only by their
        /// position.
        /// </summary>
        public static WWFlyers.Net.ChatMsg read_WWFlyers_Net_ChatMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.ChatMsg value = new WWFlyers.Net.ChatMsg();
            value.from = reader.ReadStringAllocated();
            value.team = reader.ReadUInt8Unpacked();
            value.text = reader.ReadStringAllocated();
            value.kind = reader.ReadUInt8Unpacked();
            return value;
        }
        /// <summary>
        /// The text string, then pts as an Int32.
        /// </summary>
        public static WWFlyers.Net.ScoreMsg read_WWFlyers_Net_ScoreMsg(this FishNet.Serializing.Reader reader)
        {
            WWFlyers.Net.ScoreMsg value = new WWFlyers.Net.ScoreMsg();
            value.text = reader.ReadStringAllocated();
            value.pts = reader.ReadInt32();
            return value;
        }
    }
}
