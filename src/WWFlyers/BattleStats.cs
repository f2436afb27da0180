using System;

namespace WWFlyers
{
    /// <summary>The round's kill feed, the local player's points, and each side's losses.</summary>
    public static class BattleStats
    {
        const int Kinds = 8;
        /// <summary>
        /// Flat table, index team × 8 + kind. It assumes three team values and at most eight kinds.
        /// </summary>
        static readonly int[] lost = new int[3 * Kinds];

        public static event Action<string, Team> Feed;
        public static event Action<string, int> LocalScored;

        public static void RaiseFeed(string text, Team team) { Feed?.Invoke(text, team); }
        public static void RaiseScored(string label, int pts) { LocalScored?.Invoke(label, pts); }

        /// <summary>What side t has lost of kind k this round.</summary>
        public static int Count(Team t, TargetKind k) { return lost[(int)t * Kinds + (int)k]; }
        public static void Lose(Team t, TargetKind k) { lost[(int)t * Kinds + (int)k]++; }
        public static void Reset() { Array.Clear(lost, 0, lost.Length); }

        /// <summary>The counts as they travel in StateMsg.lost.</summary>
        public static int[] Losses
        {
            // Returns a copy, so callers can't change the live counts.
            get { return (int[])lost.Clone(); }
            // A null value clears everything. A short array leaves the remaining counts at zero,
            // and a long one is cut to fit.
            set { Reset(); if (value != null) Array.Copy(value, lost, Math.Min(value.Length, lost.Length)); }
        }
    }
}
