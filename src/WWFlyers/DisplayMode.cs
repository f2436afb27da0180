using UnityEngine;

namespace WWFlyers
{
    public static class DisplayMode
    {
        // Windowed is an escape hatch from fullscreen; the resolution and
        // quality options step through what the display and project offer,
        // each remembered between sessions.
        public static bool Windowed
        {
            get { return PlayerPrefs.GetInt("ww_windowed", 0) == 1; }
            private set
            {
                PlayerPrefs.SetInt("ww_windowed", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        // Quality top is resolved from the levels' own count so a saved
        // index never points past the table's end.
        private static int TopQuality { get { return QualitySettings.names.Length - 1; } }
        private static int DefaultQuality { get { return TopQuality; } }

        public static int Quality
        {
            // Clamped in case the saved index came from a project with more levels.
            get { return Mathf.Clamp(PlayerPrefs.GetInt("ww_quality", DefaultQuality), 0, TopQuality); }
        }

        /// <summary>Steps through the project's quality levels and remembers it.</summary>
        public static void CycleQuality()
        {
            PlayerPrefs.SetInt("ww_quality", Quality >= TopQuality ? 0 : Quality + 1);
            PlayerPrefs.Save();
            Apply();
        }

        public static string QualityLabel()
        {
            // Levels live in Project Settings; naming them means no hardcoded list.
            return "QUALITY: " + QualitySettings.names[Quality].ToUpperInvariant();
        }

        // Standard heights, tallest first; odd heights exist too, so the
        // display is also offered as its own.
        private static readonly int[] Heights =
            { 2160, 1800, 1600, 1440, 1200, 1080, 900, 720 };

        // 0 = AUTO, which means native resolution.
        private static int SavedHeight { get { return PlayerPrefs.GetInt("ww_res_h", 0); } }

        private static void Native(out int w, out int h)
        {
            // The display's full system resolution, not what is left after
            // the taskbar and other windows have claimed space.
            w = Display.main.systemWidth;
            h = Display.main.systemHeight;
        }

        // AUTO is the display's native resolution.
        private static void Auto(out int w, out int h)
        {
            Native(out w, out h);
        }

        private static System.Collections.Generic.List<int> HeightChoices()
        {
            int nativeW, nativeH;
            Native(out nativeW, out nativeH);
            // AUTO plus every standard height that fits under the native one.
            var heights = new System.Collections.Generic.List<int> { 0, nativeH };
            foreach (int height in Heights)
                if (height < nativeH) heights.Add(height);
            return heights;
        }

        // The saved height at the display's own aspect ratio, evenly divisible.
        private static void Target(out int w, out int h)
        {
            int nativeW, nativeH;
            Native(out nativeW, out nativeH);
            int saved = SavedHeight;
            // A height saved on a taller display, or a display reporting no height, falls back to
            // native; the height check also keeps the division below from dividing by zero.
            if (saved <= 0 || saved > nativeH || nativeH <= 0)
            {
                Auto(out w, out h);
                return;
            }
            h = saved;
            w = saved == nativeH
                ? nativeW
                : Mathf.RoundToInt(saved * (float)nativeW / nativeH / 2f) * 2;
        }

        /// <summary>Steps from AUTO down through the heights and remembers it.</summary>
        public static void CycleResolution()
        {
            System.Collections.Generic.List<int> heights = HeightChoices();
            int at = heights.IndexOf(SavedHeight);
            // A saved height missing from this display's list counts as AUTO, so the next pick is
            // native.
            if (at < 0) at = 0;
            // The modulo wraps the smallest height back to AUTO.
            PlayerPrefs.SetInt("ww_res_h", heights[(at + 1) % heights.Count]);
            PlayerPrefs.Save();
            Apply();
        }

        public static string ResolutionLabel()
        {
            int w, h;
            Target(out w, out h);
            // Say which mode it is, since AUTO and a lower pick can read the same.
            int nativeW, nativeH;
            Native(out nativeW, out nativeH);
            // Mirrors Target's fallback so the label matches what Apply sets.
            bool auto = SavedHeight <= 0 || SavedHeight > nativeH;
            return "RESOLUTION: " + (auto ? "AUTO " : "") + w + " x " + h;
        }

        public static void Apply()
        {
            // The editor's Game view owns its own window; GUI edits and
            // batchmode runs must not fight it.
            if (Application.isEditor || Application.isBatchMode) return;
            // Only switches when the level differs, since passing true also applies expensive
            // changes.
            if (QualitySettings.GetQualityLevel() != Quality)
                QualitySettings.SetQualityLevel(Quality, true);
            if (Windowed)
            {
                // The display's full resolution minus room for the taskbar
                // and the window frame, clamped to a sane window size.
                int ww = Mathf.Min(1600, Display.main.systemWidth - 80);
                int wh = Mathf.Min(900, Display.main.systemHeight - 120);
                Screen.SetResolution(ww, wh, FullScreenMode.Windowed);
                return;
            }
            // Fullscreen at the target resolution, in a borderless window.
            int w, h;
            Target(out w, out h);
            Screen.SetResolution(w, h, FullScreenMode.FullScreenWindow);
        }

        public static void Toggle()
        {
            // The setter saves before Apply reads it back.
            Windowed = !Windowed;
            Apply();
        }

        public static string Label()
        {
            return "DISPLAY: " + (Windowed ? "WINDOWED" : "FULLSCREEN");
        }
    }
}
