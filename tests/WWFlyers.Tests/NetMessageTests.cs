// Every game message survives the game's generated writer and reader.
using System;
using System.Linq;
using System.Reflection;
using FishNet.Serializing;
using FishNet.Serializing.Generated;
using UnityEngine;
using Xunit;

namespace WWFlyers.Tests
{
    [Collection("Engine")]
    public class NetMessageTests
    {
        /// <summary>
        /// The generated InitializeOnce methods are not public, so both are called through
        /// reflection once, before any Write or Read below.
        /// </summary>
        static NetMessageTests()
        {
            foreach (Type t in new[] { typeof(GeneratedWriters___Internal), typeof(GeneratedReaders___Internal) })
                t.GetMethod("InitializeOnce", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void EveryMessageRoundTripsThroughTheGamesWriterAndReader()
        {
            // Each generated write_ method takes the writer first and the value second, so
            // parameter 1 names a written type; array writers are dropped, and arrays are reached
            // through the fields that hold them.
            Type[] types = typeof(GeneratedWriters___Internal).GetMethods().Where(m => m.Name.StartsWith("write_"))
                .Select(m => m.GetParameters()[1].ParameterType).Where(t => !t.IsArray).ToArray();
            // The count is pinned at 35, so adding or removing a message type fails here until the
            // number is changed.
            Assert.Equal(35, types.Length);
            // A fixed seed of 7 makes each run send the same values.
            System.Random rng = new System.Random(7);
            foreach (Type t in types)
                for (int variant = 0; variant < 8; variant++)
                {
                    object sent = Fill(t, rng, variant);
                    Writer writer = new Writer();
                    // GenericWriter<T> is closed over t by reflection, because t is only known at
                    // run time.
                    typeof(GenericWriter<>).MakeGenericType(t).GetMethod("Write").Invoke(null, new[] { writer, sent });
                    Reader reader = new Reader(writer.GetArraySegment());
                    object got = typeof(GenericReader<>).MakeGenericType(t).GetMethod("Read").Invoke(null, new object[] { reader });
                    // No bytes left over means the reader consumed exactly what the writer wrote.
                    Assert.Equal(0, reader.Remaining);
                    Same(sent, got, t.Name);
                }
        }

        // variant % 4: 0 = null strings/arrays, 1 = empty, 2/3 = filled.
        static object Fill(Type t, System.Random rng, int variant)
        {
            if (t == typeof(byte)) return (byte)rng.Next(256);
            if (t == typeof(bool)) return rng.Next(2) == 1;
            // Next's upper bound is exclusive, so int.MaxValue itself is never drawn.
            if (t == typeof(int)) return rng.Next(int.MinValue, int.MaxValue);
            if (t == typeof(ushort)) return (ushort)rng.Next(65536);
            if (t == typeof(float)) return (float)(rng.NextDouble() * 4000 - 2000);
            // Variant 2 carries non-ASCII letters, a character outside the basic plane and quotes;
            // variant 3 adds a random number.
            if (t == typeof(string)) return (variant % 4) switch { 0 => null, 1 => "", 2 => "Pilot ü ✈ 𝄞 \"x\"", _ => "chat " + rng.Next() };
            // Passing variant 0 is harmless because floats ignore it.
            if (t == typeof(Vector3)) return new Vector3((float)Fill(typeof(float), rng, 0), (float)Fill(typeof(float), rng, 0), (float)Fill(typeof(float), rng, 0));
            if (t == typeof(Quaternion))
            {
                // Four components in -1..1, divided by their length, give a unit quaternion; for
                // example, (0.5, 0.5, 0.5, 0.5) has length 1 and stays as it is.
                float[] c = Enumerable.Range(0, 4).Select(_ => (float)(rng.NextDouble() * 2 - 1)).ToArray();
                float m = MathF.Sqrt(c.Sum(v => v * v));
                return new Quaternion(c[0] / m, c[1] / m, c[2] / m, c[3] / m);
            }
            if (t.IsArray)
            {
                if (variant % 4 == 0) return null;
                // Filled arrays hold 1 to 3 elements, since Next(1, 4) excludes 4.
                Array a = Array.CreateInstance(t.GetElementType(), variant % 4 == 1 ? 0 : rng.Next(1, 4));
                // Element i gets variant + i + 1, so one array mixes string cases; variant 2 gives
                // 3, 4 and 5, which are a chat string, null and empty.
                for (int i = 0; i < a.Length; i++) a.SetValue(Fill(t.GetElementType(), rng, variant + i + 1), i);
                return a;
            }
            // Any other type is treated as a message: it is created with its parameterless
            // constructor and each public field is filled recursively with the same variant.
            object o = Activator.CreateInstance(t);
            foreach (FieldInfo f in t.GetFields()) f.SetValue(o, Fill(f.FieldType, rng, variant));
            return o;
        }

        static void Same(object a, object b, string path)
        {
            if (a == null) { Assert.True(b == null, path + " should be null"); return; }
            Assert.True(b != null, path + " is null");
            if (a is Quaternion q)
            {
                Quaternion r = (Quaternion)b;
                // q and -q are the same rotation, so quaternions compare by the absolute dot
                // product, which stays near 1 for equal unit quaternions despite small losses in
                // transit.
                Assert.True(MathF.Abs(q.x * r.x + q.y * r.y + q.z * r.z + q.w * r.w) > 0.9999f, path);
            }
            else if (a is Array arr)
            {
                Array brr = (Array)b;
                Assert.True(arr.Length == brr.Length, path + " length");
                for (int i = 0; i < arr.Length; i++) Same(arr.GetValue(i), brr.GetValue(i), path + "[" + i + "]");
            }
            else if (a.GetType().Namespace == "WWFlyers.Net")
                foreach (FieldInfo f in a.GetType().GetFields()) Same(f.GetValue(a), f.GetValue(b), path + "." + f.Name);
            else Assert.True(a.Equals(b), $"{path}: sent {a}, got {b}");
        }
    }
}
