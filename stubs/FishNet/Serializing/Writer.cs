// Stands in for FishNet's Writer and GenericWriter<T>: little-endian binary writing into a growing buffer.
using System;
using System.Buffers.Binary;
using System.Text;
using FishNet.Serializing.Helping;
using UnityEngine;

namespace FishNet.Serializing
{
    public partial class Writer
    {
        byte[] _buffer = new byte[64];
        int _length;

        Span<byte> Take(int n)
        {
            if (_length + n > _buffer.Length) Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _length + n));
            Span<byte> s = _buffer.AsSpan(_length, n);
            _length += n;
            return s;
        }

        public ArraySegment<byte> GetArraySegment() => new ArraySegment<byte>(_buffer, 0, _length);
        public void WriteUInt8Unpacked(byte value) => Take(1)[0] = value;
        public void WriteBoolean(bool value) => Take(1)[0] = value ? (byte)1 : (byte)0;
        public void WriteUInt16(ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(Take(2), value);
        public void WriteInt32(int value) => BinaryPrimitives.WriteInt32LittleEndian(Take(4), value);
        public void WriteUInt32(uint value) => BinaryPrimitives.WriteUInt32LittleEndian(Take(4), value);
        public void WriteSingle(float value) => WriteInt32(BitConverter.SingleToInt32Bits(value));
        public void WriteVector3(Vector3 value) { WriteSingle(value.x); WriteSingle(value.y); WriteSingle(value.z); }
        public void WriteQuaternion32(Quaternion value) => WriteUInt32(Quaternion32Compression.Compress(value));

        // Length -1 marks null, as FishNet does for unset collections.
        public void WriteString(string value)
        {
            if (value == null) { WriteInt32(-1); return; }
            int n = Encoding.UTF8.GetByteCount(value);
            WriteInt32(n);
            Encoding.UTF8.GetBytes(value, Take(n));
        }

        public void WriteArray<T>(T[] value)
        {
            if (value == null) { WriteInt32(-1); return; }
            WriteInt32(value.Length);
            foreach (T item in value) GenericWriter<T>.Write(this, item);
        }

        // A transport frame: 4-byte payload length (patched over the reserved first 4 bytes), then the payload.
        internal byte[] ToFrame()
        {
            BinaryPrimitives.WriteInt32LittleEndian(_buffer, _length - 4);
            return _buffer.AsSpan(0, _length).ToArray();
        }
    }

    public static class GenericWriter<T>
    {
        static Action<Writer, T> _write;

        static GenericWriter()
        {
            // Only int has a built-in writer here, and every other type throws until SetWrite
            // registers one, whereas FishNet provides writers for its common built-in types.
            if (typeof(T) == typeof(int)) _write = (Action<Writer, T>)(Delegate)new Action<Writer, int>((w, v) => w.WriteInt32(v));
        }

        public static void SetWrite(Action<Writer, T> value) => _write = value;

        public static void Write(Writer writer, T value)
        {
            if (_write == null) throw new InvalidOperationException("FishNet: no writer registered for " + typeof(T).FullName);
            _write(writer, value);
        }
    }
}
