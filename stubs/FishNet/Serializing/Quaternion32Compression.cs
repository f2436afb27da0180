// Stands in for FishNet's Quaternion32Compression: "smallest three" packing of a rotation into 32 bits.
using System;
using UnityEngine;

namespace FishNet.Serializing.Helping
{
    // Bits 30-31: index of the largest component (dropped, made positive); then three 10-bit components in [-1/sqrt2, 1/sqrt2].
    public static class Quaternion32Compression
    {
        const float Max = 0.70710678f;
        const uint Mask = 1023;

        public static uint Compress(Quaternion q)
        {
            Span<float> c = stackalloc float[] { q.x, q.y, q.z, q.w };
            float mag = MathF.Sqrt(c[0] * c[0] + c[1] * c[1] + c[2] * c[2] + c[3] * c[3]);
            if (mag < 1e-6f) { c.Clear(); c[3] = mag = 1f; }
            int big = 0;
            for (int i = 1; i < 4; i++) if (MathF.Abs(c[i]) > MathF.Abs(c[big])) big = i;
            float scale = (c[big] < 0 ? -1f : 1f) / mag;
            uint result = (uint)big << 30;
            int shift = 20;
            for (int i = 0; i < 4; i++)
            {
                if (i == big) continue;
                float v = Math.Clamp(c[i] * scale, -Max, Max);
                result |= (uint)MathF.Round((v + Max) / (2f * Max) * Mask) << shift;
                shift -= 10;
            }
            return result;
        }

        public static Quaternion Decompress(uint packed)
        {
            int big = (int)(packed >> 30);
            Span<float> c = stackalloc float[4];
            float sum = 0f;
            int shift = 20;
            for (int i = 0; i < 4; i++)
            {
                if (i == big) continue;
                c[i] = ((packed >> shift) & Mask) / (float)Mask * 2f * Max - Max;
                sum += c[i] * c[i];
                shift -= 10;
            }
            c[big] = MathF.Sqrt(MathF.Max(0f, 1f - sum));
            return new Quaternion(c[0], c[1], c[2], c[3]);
        }
    }
}
