/*
 * Holds the match settings as static state shared by the whole game: era, game mode, friendly fire
 * and the escort options. SetEra stores the era, pushes it into the plane and battle catalogs, and
 * raises EraChanged only when the value actually differs. Between rounds PlanNext must run before
 * ApplyNext, since ApplyNext only copies the NextEra and NextMode that PlanNext chose.
 * LoadPreferences and SavePreferences move these settings to and from PlayerPrefs as 0/1 integers.
 */
using System;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    public static class MatchRules
    {
        public static event Action EraChanged;
        public static bool FriendlyFire { get; set; }
        public static Era CurrentEra { get; private set; } = Era.WW1;
        public static bool EraRandom { get; set; }

        public static void SetEra(Era e)
        {
            // The change is measured before the assignment; the catalogs are reapplied even when
            // the era is unchanged, but listeners hear only real changes.
            bool changed = e != CurrentEra;
            CurrentEra = e;
            if (PlaneCatalog.I != null) PlaneCatalog.I.Apply(e);
            if (BattleCatalog.I != null) BattleCatalog.I.Apply(e);
            if (changed) EraChanged?.Invoke();
        }

        /// <summary>Picks a random era when the era is set to random.</summary>
        public static void RollEra()
        { if (EraRandom) SetEra(UnityEngine.Random.value < 0.5f ? Era.WW2 : Era.WW1); }

        public static string EraName(Era e) { return e == Era.WW2 ? "WORLD WAR II" : "WORLD WAR I"; }

        public static GameMode Mode { get; set; } = GameMode.Classic;
        public static bool NightRaid = false;
        public static bool ModeAlternate = false;   // each round plays the other escort/classic
        public static bool RandomRound = false;     // every round is a coin flip between escort and classic
        public static bool Rotate = false;          // full rotation through both modes of both eras
        public static Era NextEra = Era.WW1;
        public static GameMode NextMode = GameMode.Classic;
        public const int EscortMaxSlots = 8;

        /// <summary>Picks the next round's era and mode.</summary>
        public static void PlanNext()
        {
            if (Rotate)
            {
                // Encodes the current round as 0 to 3 (WW2 adds 2, Escort adds 1) and steps one
                // ahead with wrap: WW1 Classic 0 goes to 1 WW1 Escort, then 2 WW2 Classic, 3 WW2
                // Escort, and back to 0.
                int step = (((CurrentEra == Era.WW2 ? 2 : 0) + (Mode == GameMode.Escort ? 1 : 0) + 1) % 4);
                NextEra = step >= 2 ? Era.WW2 : Era.WW1;
                NextMode = (step & 1) == 1 ? GameMode.Escort : GameMode.Classic;
                return;
            }
            // With Rotate off, the era is a coin flip only when EraRandom is set and is otherwise
            // kept; for the mode, RandomRound takes precedence over ModeAlternate.
            NextEra = EraRandom ? (UnityEngine.Random.value < 0.5f ? Era.WW2 : Era.WW1) : CurrentEra;
            if (RandomRound) NextMode = UnityEngine.Random.value < 0.5f ? GameMode.Escort : GameMode.Classic;
            else             NextMode = ModeAlternate ? (Mode == GameMode.Escort ? GameMode.Classic : GameMode.Escort) : Mode;
        }

        /// <summary>Makes the planned round real.</summary>
        public static void ApplyNext()
        {
            SetEra(NextEra);
            // Mode is set after SetEra, so EraChanged handlers still see the previous round's
            // mode.
            Mode = NextMode;
        }

        public static string Describe(GameMode m, Era e)
        {
            if (m == GameMode.Classic)
                return "Two air forces and a ground war below. Shoot down enemy planes, knock " +
                       "out tanks, cannons and troops, and carry your side to the score limit " +
                       "before the clock runs out.";
            // The escort text names the bomber type by era, the only era-dependent part of either
            // description.
            return "Everybody flies for the Allies. Guard the " +
                   (e == Era.WW2 ? "B-17 bomber stream" : "bomber airships") +
                   " from the fighters until they reach the city, then watch the raid. You score " +
                   "for your own kills, plus a shared bonus for every building destroyed times " +
                   "every bomber that survives.";
        }

        public static string RoundTitle(GameMode m, Era e) { return EraName(e) + "  -  " + ModeName(m); }
        public static string ModeName(GameMode m) { return m == GameMode.Classic ? "CLASSIC BATTLE" : "BOMBER ESCORT"; }

        public static bool EscortFill = true;
        public static int EscortSlots = 6;

        public static void LoadPreferences()
        {
            FriendlyFire = PlayerPrefs.GetInt("ww_friendly_fire", 0) == 1;
            // In batch mode only friendly fire is loaded; mode, escort options, night raid and era
            // keep their current values.
            if (!Application.isBatchMode)
            {
                Mode = PlayerPrefs.GetInt("ww_mode", 0) == 1 ? GameMode.Escort : GameMode.Classic;
                EscortFill = PlayerPrefs.GetInt("ww_escort_fill", 1) == 1;
                // A stored slot count outside 2 to EscortMaxSlots is clamped, so a saved 12 loads
                // as 8 and a saved 0 loads as 2.
                EscortSlots = Mathf.Clamp(PlayerPrefs.GetInt("ww_escort_slots", 6), 2, EscortMaxSlots);
                NightRaid = PlayerPrefs.GetInt("ww_night_raid", 0) == 1;
                SetEra(PlayerPrefs.GetInt("ww_era", 0) == 1 ? Era.WW2 : Era.WW1);
            }
        }

        public static void SavePreferences()
        {
            PlayerPrefs.SetInt("ww_friendly_fire", FriendlyFire ? 1 : 0);
            PlayerPrefs.SetInt("ww_era", CurrentEra == Era.WW2 ? 1 : 0);
            // The mode is written only when NetSession.IsClientMode is false; the other settings
            // are written either way.
            if (!NetSession.IsClientMode) PlayerPrefs.SetInt("ww_mode", Mode == GameMode.Escort ? 1 : 0);
            PlayerPrefs.SetInt("ww_escort_fill", EscortFill ? 1 : 0);
            PlayerPrefs.SetInt("ww_escort_slots", EscortSlots);
            PlayerPrefs.SetInt("ww_night_raid", NightRaid ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
