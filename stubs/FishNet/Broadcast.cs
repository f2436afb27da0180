// Stands in for FishNet.Broadcast: the marker every message struct implements, and its wire id.
using System;
using FishNet.Serializing;

namespace FishNet.Broadcast
{
    public interface IBroadcast { }

    // Id = FNV-1a of the type's full name: the same in every process. Frames are built once per send.
    internal static class BroadcastId<T>
    {
        internal static readonly uint Id = Hash(typeof(T).FullName);

        static uint Hash(string s)
        {
            uint h = 2166136261;
            foreach (char c in s) h = (h ^ c) * 16777619;
            return h;
        }

        internal static byte[] Frame(T message)
        {
            Writer writer = new Writer();
            writer.WriteInt32(0);
            writer.WriteUInt32(Id);
            GenericWriter<T>.Write(writer, message);
            return writer.ToFrame();
        }
    }
}
