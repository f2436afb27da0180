using UnityEngine;

namespace WWFlyers {

// Three winding roads across the field, each the sum of two sine bends.
// The parameters are rolled from a seed, so the bends differ from seed to seed.
//
// X(road, z) is a pure function of z, so everything that follows a road
// agrees on where it is.
public static class BattleRoad {
    public const int Count = 3;

    static readonly float[] off = new float[Count];
    static readonly float[] a1 = new float[Count], p1 = new float[Count], f1 = new float[Count];
    static readonly float[] a2 = new float[Count], p2 = new float[Count], f2 = new float[Count];

    public static int Seed { get; private set; }

    /// <summary>
    /// Seed 7 up front means X is valid before anyone calls Generate.
    /// </summary>
    static BattleRoad() { Generate(7); }

    // Same numbers for the same seed.
    public static void Generate(int seed) {
        Seed = seed;
        System.Random r = new System.Random(seed);
        // Every road draws its numbers in a fixed order. Adding or reordering a draw changes every
        // road after it for the same seed.
        System.Func<float, float, float> q = (lo, hi) => lo + (float)r.NextDouble() * (hi - lo);
        for (int i = 0; i < Count; i++) {
            // The first road runs near the middle; the others start well out to the sides.
            float o = i == 0 ? q(-70f, 70f) : i == 1 ? q(210f, 270f) * -1f : q(210f, 270f);
            // The outer roads may swap sides at random, together, so one runs on each flank.
            if ((r.Next(2) == 0 && i == 1) || (i == 2 && off[1] > 0f)) o = -o;
            // Road 1 is stored before road 2 reads off[1], so road 2 always ends up on the
            // opposite flank.
            off[i] = o;
            a1[i] = q(30f, 62f);  p1[i] = q(190f, 300f);  f1[i] = q(0f, 6.28f);
            a2[i] = q(10f, 26f);  p2[i] = q(70f, 120f);   f2[i] = q(0f, 6.28f);
        }
        // Raised only after all arrays are filled, so listeners see a complete set.
        Changed?.Invoke();
    }
    public static event System.Action Changed;

    public static float X(int road, float z) {
        // An out-of-range road index is clamped rather than thrown on.
        road = Mathf.Clamp(road, 0, Count - 1);
        // The bends add at most 62 + 26 = 88 m either side of the road's offset.
        return off[road] + a1[road] * Mathf.Sin(z / p1[road] + f1[road])
                         + a2[road] * Mathf.Sin(z / p2[road] + f2[road]);
    }

    public static float X(float z) => X(0, z);    // the main road
}
}
