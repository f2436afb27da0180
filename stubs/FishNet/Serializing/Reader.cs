// Stands in for FishNet's Reader and GenericReader<T>: the mirror of Writer over a byte segment.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using FishNet.Serializing.Helping;
using UnityEngine;

namespace FishNet.Serializing
{
    public partial class Reader
    {
        readonly byte[] _buffer;
        readonly int _end;
        int _position;
        public int Remaining => _end - _position;

        public Reader(ArraySegment<byte> segment)
        {
            _buffer = segment.Array;
            _position = segment.Offset;
            _end = segment.Offset + segment.Count;
        }

        ReadOnlySpan<byte> Take(int n)
        {
            if (n > Remaining) throw new EndOfStreamException($"FishNet Reader: needs {n} bytes, {Remaining} left");
            ReadOnlySpan<byte> s = _buffer.AsSpan(_position, n);
            _position += n;
            return s;
        }

        public byte ReadUInt8Unpacked() => Take(1)[0];
        public bool ReadBoolean() => Take(1)[0] != 0;
        public ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
        public uint ReadUInt32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
        public float ReadSingle() => BitConverter.Int32BitsToSingle(ReadInt32());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion32() => Quaternion32Compression.Decompress(ReadUInt32());

        public string ReadStringAllocated()
        {
            int n = ReadInt32();
            return n < 0 ? null : Encoding.UTF8.GetString(Take(n));
        }

        public T[] ReadArrayAllocated<T>()
        {
            int n = ReadInt32();
            if (n < 0) return null;
            T[] result = new T[n];
            for (int i = 0; i < n; i++) result[i] = GenericReader<T>.Read(this);
            return result;
        }
    }

    public static class GenericReader<T>
    {
        static Func<Reader, T> _read;

        static GenericReader()
        {
            // Only int has a built-in reader here, and every other type throws until SetRead
            // registers one, whereas FishNet provides readers for its common built-in types.
            if (typeof(T) == typeof(int)) _read = (Func<Reader, T>)(Delegate)new Func<Reader, int>(r => r.ReadInt32());
        }

        public static void SetRead(Func<Reader, T> value) => _read = value;

        public static T Read(Reader reader)
        {
            if (_read == null) throw new InvalidOperationException("FishNet: no reader registered for " + typeof(T).FullName);
            return _read(reader);
        }
    }
}
