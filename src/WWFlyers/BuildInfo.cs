using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Build version line for the lobby.
    ///
    /// Reads the Resources text asset BuildStamp - "&lt;version&gt;|&lt;date&gt;". If that
    /// file's version no longer matches the running build it's ignored and the
    /// bare app version is shown - it never shows a stale date.
    /// </summary>
    public static class BuildInfo
    {
        // "v0.9.8  -  built 24 May 2026 4:45 PM", or just "v0.9.8" without a matching stamp.
        public static string Text()
        {
            string line = "v" + Application.version;
            var stamp = Resources.Load<TextAsset>("BuildStamp");
            // A missing asset comes back null, so there is no exception.
            if (stamp == null || string.IsNullOrEmpty(stamp.text)) return line;
            var parts = stamp.text.Split('|');
            // Trim strips surrounding whitespace and newlines from the file, so they don't break
            // the version match; anything after a second '|' is dropped.
            if (parts.Length < 2 || parts[0].Trim() != Application.version) return line;
            return line + "  -  built " + parts[1].Trim();
        }
    }
}
