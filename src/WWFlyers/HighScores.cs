using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers {
    /// <summary>
    /// Per-mode high score table, kept in a file in Application.persistentDataPath.
    ///
    /// The key is MODE + ERA + CONTEXT + STYLE. A headless server and a single-player
    /// session write different scores against the same era, and mixing them would let an
    /// offline score stand as the best one online.
    ///
    /// Everything is local: scores are not sent over the network.
    /// </summary>
    public static class HighScores {
        /// Bump when the score scale changes. A table written by an older version is
        /// DISCARDED on load rather than converted, so old scores cannot stand above
        /// anything reachable now.
        private const int Version = 2;

        /// Which of a pilot's two totals to post. The two are not summed: a round is
        /// submitted once per style rather than as the combined score.
        public enum Style { Air, Foot }

        /// Where the game is running. Each gets its own entries so a server's runs do not
        /// land in the same table as a single-player session on that machine.
        public enum Context { SinglePlayer, Hosted, Server }

        /// <summary>
        /// JsonUtility writes only public fields, so all four stay public. utc holds the "o"
        /// round-trip string written on submission.
        /// </summary>
        [System.Serializable] private class Entry {
            public string key;
            public int value;
            public string player;
            public string utc;
        }
        /// <summary>
        /// A file without a version field loads with version 0, which is below Version, so it is
        /// treated as old and discarded.
        /// </summary>
        [System.Serializable] private class Table {
            public int version;
            public List<Entry> entries = new List<Entry>();
        }

        private static string FilePath {
            get { return Path.Combine(Application.persistentDataPath, "high_scores.json"); }
        }

        /// <summary>
        /// Uses the enum names, e.g. Escort, WW2, Server, Air gives "Escort|WW2|Server|Air".
        /// Renaming an enum member orphans every stored entry under the old name.
        /// </summary>
        private static string Key(GameMode m, Era e, Context c, Style s) {
            return m + "|" + e + "|" + c + "|" + s;
        }

        /// <summary>
        /// Read from disk once per process. Later edits to the file are not seen until restart.
        /// </summary>
        private static Table cache;

        private static Table Load() {
            if (cache != null) return cache;
            try {
                cache = File.Exists(FilePath)
                    ? JsonUtility.FromJson<Table>(File.ReadAllText(FilePath)) ?? new Table()
                    : new Table();
                // A file lacking the list still yields an empty one, so callers can Find and Add
                // without null checks.
                if (cache.entries == null) cache.entries = new List<Entry>();
            } catch (System.Exception ex) {
                Debug.LogWarning("[HighScores] could not read " + FilePath + ": " + ex.Message);
                // An unreadable file also becomes version 0. The discard below then copies it
                // aside and overwrites it.
                cache = new Table();
            }
            // Old scale => not comparable => discard. The previous file is kept beside the
            // new one rather than deleted, so the user's own scores for the old game are
            // not destroyed.
            if (cache.version < Version) {
                try {
                    if (File.Exists(FilePath)) {
                        // Overwrites any earlier backup, so only the most recent discarded file is
                        // kept, whatever version it was.
                        File.Copy(FilePath, Path.Combine(Application.persistentDataPath, "high_scores_v1.json"), true);
                    }
                } catch (System.Exception) {}
                cache.entries.Clear();
                cache.version = Version;
                // Saved at once so the next load sees the current version and does not discard
                // again.
                Save();
            }
            return cache;
        }
        private static void Save() {
            try {
                Directory.CreateDirectory(Application.persistentDataPath);
                // A failed write is only logged. The new value stays in the cache for this
                // session.
                File.WriteAllText(FilePath, JsonUtility.ToJson(cache, true));
            } catch (System.Exception ex) {
                Debug.LogWarning("[HighScores] could not write " + FilePath + ": " + ex.Message);
            }
        }

        /// <summary>Where this game is running, as far as the scoreboard is concerned.</summary>
        public static Context CurrentContext() {
            NetSession s = NetSession.I;
            // No session at all counts as single player.
            if (s == null || s.Mode == NetMode.Offline) return Context.SinglePlayer;
            // Every mode other than Offline and Dedicated maps to Hosted.
            return s.Mode == NetMode.Dedicated ? Context.Server : Context.Hosted;
        }

        // --------------------------------------------------------------
        // Submission. A finished round can carry many pilots, and the board is about the
        // human(s), so this filters to the human(s) in the round, takes their best, and
        // compares that against what is stored for THIS mode and context.
        // --------------------------------------------------------------

        private static string Describe(Entry e) {
            string when = "";
            System.DateTime d;
            // RoundtripKind keeps the stored UTC kind, so ToLocalTime converts it correctly. An
            // empty or unparsable stamp just drops the date.
            if (System.DateTime.TryParse(e.utc, null, System.Globalization.DateTimeStyles.RoundtripKind, out d)) {
                when = "  -  " + d.ToLocalTime().ToString("d MMM yyyy");
            }
            // N0 adds the current culture's group separators, e.g. 12345 becomes "12,345" in an
            // English culture.
            return e.value.ToString("N0") + " by " + e.player + when;
        }

        private static string Label(GameMode m, Era e, Context c, Style s) {
            return (s == Style.Foot ? "ON FOOT  " : "IN THE AIR  ") +
                   (c == Context.Hosted ? "HOSTED" : c == Context.Server ? "SERVER" : "SINGLE PLAYER") + "  " +
                   (e == Era.WW2 ? "WWII" : "WWI") + " " +
                   (m == GameMode.Escort ? "BOMBER ESCORT" : "CLASSIC");
        }

        /// <summary>
        /// Submits the human(s) of a finished round and returns the debrief text. The air
        /// table is always reported; the foot table only when a human scored on foot.
        /// </summary>
        public static string SubmitRound(GameMode m, Era e, IEnumerable<PilotRecord> records) {
            // Copied to a list because it is walked up to three times: the Air pass, the Exists
            // check and the Foot pass.
            List<PilotRecord> recList = new List<PilotRecord>(records);
            // TWO tables, and they are not comparable with each other, so a round is
            // submitted once for each.
            string r = SubmitStyle(m, e, recList, Style.Air);
            // Any non-zero ground score counts, including a negative one. That reports the foot
            // table even though such a total can never post.
            bool scoredOnFoot = recList.Exists(delegate (PilotRecord x) { return x.isHuman && (x.groundScore != 0 || x.groundKills > 0); });
            if (!scoredOnFoot) return r;
            return r + "\n\n" + SubmitStyle(m, e, recList, Style.Foot);
        }

        // A pilot's total for the column being posted: the ground total on foot, and the
        // score minus the ground total in the air.
        private static int Points(PilotRecord r, Style s) {
            // Example: score 1200 with groundScore 300 posts 900 in the air and 300 on foot.
            return s == Style.Foot ? r.groundScore : r.score - r.groundScore;
        }

        private static string SubmitStyle(GameMode m, Era e, List<PilotRecord> records, Style s) {
            Context c = CurrentContext();
            string key = Key(m, e, c, s);
            Table t = Load();
            Entry existing = t.entries.Find(delegate (Entry x) { return x.key == key; });

            PilotRecord best = null;
            foreach (PilotRecord r in records) {
                // Bots never post. A zero or negative total never posts either, so a table stays
                // empty rather than holding 0.
                if (!r.isHuman) continue;
                if (Points(r, s) <= 0) continue;
                // Strictly greater, so on a tie the first human in record order wins.
                if (best == null || Points(r, s) > Points(best, s)) best = r;
            }

            string label = Label(m, e, c, s);
            // An equal score does not replace the stored one, so the earlier holder keeps it.
            if (best != null && (existing == null || Points(best, s) > existing.value)) {
                // Taken before the entry is overwritten, while it still holds the old holder and
                // value.
                string was = existing == null ? "" : "   (beat " + existing.player + "'s " + existing.value.ToString("N0") + ")";
                if (existing == null) { existing = new Entry { key = key }; t.entries.Add(existing); }
                existing.value = Points(best, s);
                existing.player = string.IsNullOrEmpty(best.name) ? "unknown" : best.name;
                // Round-trip UTC string, which Describe parses back and shows in local time.
                existing.utc = System.DateTime.UtcNow.ToString("o");
                Save();
                return "<color=#FFF266><b>NEW HIGH SCORE</b></color>  " + existing.value.ToString("N0") + " by " + existing.player + was
                    + "\n<size=70%>" + label + "</size>";
            }
            return existing != null
                ? "HIGH SCORE  " + Describe(existing) + "\n<size=70%>" + label + "</size>"
                : "<size=70%>" + label + "</size>\nno high score yet";
        }
    }
}
