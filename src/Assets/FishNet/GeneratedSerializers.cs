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
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static class GeneratedWriters___Internal
    {
        [UnityEngine.RuntimeInitializeOnLoadMethodAttribute]
        private static void InitializeOnce()
        {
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
            GenericWriter<WWFlyers.Net.LobbyPlayer[]>.SetWrite((writer, value) => write_WWFlyers_Net_LobbyPlayer_Array(writer, value));
            GenericWriter<WWFlyers.Net.StateMsg>.SetWrite((writer, value) => write_WWFlyers_Net_StateMsg(writer, value));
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
        public static void write_WWFlyers_Net_JoinMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.JoinMsg value)
        {
            writer.WriteString(value.name);
        }
        public static void write_WWFlyers_Net_LobbySetMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.LobbySetMsg value)
        {
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteUInt8Unpacked(value.plane);
            writer.WriteBoolean(value.spectate);
            writer.WriteUInt8Unpacked(value.role);
            writer.WriteUInt8Unpacked(value.cls);
        }
        public static void write_WWFlyers_Net_StartMatchMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.StartMatchMsg value)
        {
        }
        public static void write_WWFlyers_Net_EnterBattleMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.EnterBattleMsg value)
        {
        }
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
        public static void write_WWFlyers_Net_ChatSendMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.ChatSendMsg value)
        {
            writer.WriteString(value.text);
        }
        public static void write_WWFlyers_Net_GunStateMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.GunStateMsg value)
        {
            writer.WriteSingle(value.yaw);
            writer.WriteSingle(value.pitch);
        }
        public static void write_WWFlyers_Net_OrderMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.OrderMsg value)
        {
            writer.WriteUInt8Unpacked(value.order);
        }
        public static void write_WWFlyers_Net_VoteMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.VoteMsg value)
        {
            writer.WriteUInt8Unpacked(value.action);
        }
        public static void write_WWFlyers_Net_GunFireMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.GunFireMsg value)
        {
        }
        public static void write_WWFlyers_Net_BailMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.BailMsg value)
        {
            writer.WriteUInt8Unpacked(value.cls);
        }
        public static void write_WWFlyers_Net_FootStateMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootStateMsg value)
        {
            writer.WriteVector3(value.pos);
            writer.WriteSingle(value.yaw);
            writer.WriteUInt8Unpacked(value.phase);
        }
        public static void write_WWFlyers_Net_FootShotMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootShotMsg value)
        {
            writer.WriteVector3(value.from);
            writer.WriteVector3(value.dir);
        }
        public static void write_WWFlyers_Net_FootGrenadeMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootGrenadeMsg value)
        {
            writer.WriteVector3(value.from);
            writer.WriteVector3(value.vel);
        }
        public static void write_WWFlyers_Net_FootReturnMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootReturnMsg value)
        {
        }
        public static void write_WWFlyers_Net_LobbyMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.LobbyMsg value)
        {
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
        public static void write_WWFlyers_Net_LobbyPlayer_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.LobbyPlayer[] value)
        {
            writer.WriteArray<WWFlyers.Net.LobbyPlayer>(value);
        }
        public static void write_WWFlyers_Net_StateMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.StateMsg value)
        {
            writer.WriteUInt8Unpacked(value.matchState);
            writer.WriteUInt8Unpacked(value.era);
            writer.WriteUInt8Unpacked(value.sky);
            writer.WriteSingle(value.timeLeft);
            writer.WriteUInt8Unpacked(value.winner);
            writer.WriteInt32(value.scoreAllies);
            writer.WriteInt32(value.scoreCentral);
            write_System_Int32_Array(writer, value.lost);
            write_WWFlyers_Net_PilotInfo_Array(writer, value.pilots);
            writer.WriteUInt8Unpacked(value.mode);
            writer.WriteInt32(value.citySeed);
            writer.WriteSingle(value.escortProgress);
            writer.WriteUInt8Unpacked(value.bombersAlive);
            writer.WriteUInt8Unpacked(value.bombersTotal);
            writer.WriteUInt8Unpacked(value.escortPhase);
            writer.WriteUInt16(value.buildingsDown);
            writer.WriteUInt16(value.buildingsTotal);
            writer.WriteBoolean(value.siren);
            writer.WriteUInt8Unpacked(value.nextEra);
            writer.WriteUInt8Unpacked(value.nextMode);
            writer.WriteString(value.recordLine);
            writer.WriteInt32(value.roadSeed);
            writer.WriteBoolean(value.voteActive);
            writer.WriteUInt8Unpacked(value.voteYes);
            writer.WriteUInt8Unpacked(value.voteNo);
            writer.WriteUInt8Unpacked(value.voteExpected);
            writer.WriteString(value.voteCaller);
            writer.WriteSingle(value.voteLeft);
        }
        public static void write_System_Int32_Array(this FishNet.Serializing.Writer writer, int[] value)
        {
            writer.WriteArray<int>(value);
        }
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
        public static void write_WWFlyers_Net_PilotInfo_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.PilotInfo[] value)
        {
            writer.WriteArray<WWFlyers.Net.PilotInfo>(value);
        }
        public static void write_WWFlyers_Net_PlaneSnapMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.PlaneSnapMsg value)
        {
            write_WWFlyers_Net_PlaneEnt_Array(writer, value.planes);
        }
        public static void write_WWFlyers_Net_PlaneEnt(this FishNet.Serializing.Writer writer, WWFlyers.Net.PlaneEnt value)
        {
            writer.WriteInt32(value.rec);
            writer.WriteUInt16(value.id);
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteUInt8Unpacked(value.def);
            writer.WriteUInt8Unpacked(value.skin);
            writer.WriteUInt8Unpacked(value.hp);
            writer.WriteVector3(value.pos);
            writer.WriteQuaternion32(value.rot);
            writer.WriteSingle(value.speed);
        }
        public static void write_WWFlyers_Net_PlaneEnt_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.PlaneEnt[] value)
        {
            writer.WriteArray<WWFlyers.Net.PlaneEnt>(value);
        }
        public static void write_WWFlyers_Net_UnitSnapMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.UnitSnapMsg value)
        {
            write_WWFlyers_Net_UnitEnt_Array(writer, value.units);
        }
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
        public static void write_WWFlyers_Net_UnitEnt_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.UnitEnt[] value)
        {
            writer.WriteArray<WWFlyers.Net.UnitEnt>(value);
        }
        public static void write_WWFlyers_Net_EventsMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.EventsMsg value)
        {
            write_WWFlyers_Net_ShotEv_Array(writer, value.shots);
            write_WWFlyers_Net_LaunchEv_Array(writer, value.launches);
            write_WWFlyers_Net_BoomEv_Array(writer, value.booms);
        }
        public static void write_WWFlyers_Net_ShotEv(this FishNet.Serializing.Writer writer, WWFlyers.Net.ShotEv value)
        {
            writer.WriteVector3(value.from);
            writer.WriteVector3(value.dir);
            writer.WriteSingle(value.speed);
            writer.WriteUInt8Unpacked(value.width);
            writer.WriteUInt16(value.src);
        }
        public static void write_WWFlyers_Net_ShotEv_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.ShotEv[] value)
        {
            writer.WriteArray<WWFlyers.Net.ShotEv>(value);
        }
        public static void write_WWFlyers_Net_LaunchEv(this FishNet.Serializing.Writer writer, WWFlyers.Net.LaunchEv value)
        {
            writer.WriteVector3(value.from);
            writer.WriteVector3(value.vel);
            writer.WriteUInt8Unpacked(value.kind);
            writer.WriteUInt16(value.src);
        }
        public static void write_WWFlyers_Net_LaunchEv_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.LaunchEv[] value)
        {
            writer.WriteArray<WWFlyers.Net.LaunchEv>(value);
        }
        public static void write_WWFlyers_Net_BoomEv(this FishNet.Serializing.Writer writer, WWFlyers.Net.BoomEv value)
        {
            writer.WriteVector3(value.pos);
            writer.WriteUInt8Unpacked(value.kind);
            writer.WriteBoolean(value.fire);
            writer.WriteUInt8Unpacked(value.team);
        }
        public static void write_WWFlyers_Net_BoomEv_Array(this FishNet.Serializing.Writer writer, WWFlyers.Net.BoomEv[] value)
        {
            writer.WriteArray<WWFlyers.Net.BoomEv>(value);
        }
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
        public static void write_WWFlyers_Net_DiedMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.DiedMsg value)
        {
            writer.WriteUInt16(value.entityId);
            writer.WriteString(value.cause);
            writer.WriteString(value.killer);
        }
        public static void write_WWFlyers_Net_FootMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FootMsg value)
        {
            writer.WriteUInt16(value.entityId);
            writer.WriteUInt8Unpacked(value.cls);
        }
        public static void write_WWFlyers_Net_FeedMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.FeedMsg value)
        {
            writer.WriteString(value.text);
            writer.WriteUInt8Unpacked(value.team);
        }
        public static void write_WWFlyers_Net_ChatMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.ChatMsg value)
        {
            writer.WriteString(value.from);
            writer.WriteUInt8Unpacked(value.team);
            writer.WriteString(value.text);
            writer.WriteUInt8Unpacked(value.kind);
        }
        public static void write_WWFlyers_Net_ScoreMsg(this FishNet.Serializing.Writer writer, WWFlyers.Net.ScoreMsg value)
        {
            writer.WriteString(value.text);
            writer.WriteInt32(value.pts);
        }
    }
}
