using UnityEngine;

namespace WWFlyers
{
    /// Sound settings, remembered in PlayerPrefs and applied as soon as they are set:
    /// SOUND is the listener's volume; the music follows MUSIC, MUTE MUSIC, MUTE and the BOSS cover.
    public static class GameAudio
    {
        /// <summary>
        /// Not stored in PlayerPrefs, so it is false at every launch.
        /// </summary>
        static bool boss;

        /// <summary>
        /// When unset, SOUND defaults to 1 and MUSIC to 0.5.
        /// </summary>
        public static float Sfx { get => PlayerPrefs.GetFloat("ww_sfx", 1f); set => SetF("ww_sfx", value); }
        public static float Music { get => PlayerPrefs.GetFloat("ww_music", 0.5f); set => SetF("ww_music", value); }
        public static bool MusicMuted { get => PlayerPrefs.GetInt("ww_music_muted", 0) == 1; set => SetI("ww_music_muted", value ? 1 : 0); }
        public static bool MuteAll { get => PlayerPrefs.GetInt("ww_mute_all", 0) == 1; set => SetI("ww_mute_all", value ? 1 : 0); }
        /// The boss cover is up: silence, for this session only (the cover itself starts down).
        public static bool BossQuiet { get => boss; set { boss = value; Apply(); } }

        /// <summary>
        /// Clamped to 0..1, then saved and applied at once.
        /// </summary>
        static void SetF(string key, float v) { PlayerPrefs.SetFloat(key, Mathf.Clamp01(v)); PlayerPrefs.Save(); Apply(); }
        static void SetI(string key, int v) { PlayerPrefs.SetInt(key, v); PlayerPrefs.Save(); Apply(); }

        public static void Apply()
        {
            // Only this volume is zeroed here; the music ignores the listener and is silenced in
            // MusicManager.Apply.
            AudioListener.volume = MuteAll || boss ? 0f : Sfx;
            MusicManager.Apply();
        }
    }

    /// The game's music, looping at GameAudio's music volume. Made by GameUI when there is none.
    public class MusicManager : MonoBehaviour
    {
        static MusicManager inst;
        AudioSource src;

        void Awake()
        {
            // The last MusicManager to wake replaces any earlier one.
            inst = this;
            DontDestroyOnLoad(gameObject);
            src = gameObject.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = true;
            src.ignoreListenerVolume = true;   // SOUND must not turn the music down
            // FxLibrary must have woken before this for a clip to be set; otherwise nothing plays.
            src.clip = FxLibrary.I != null ? FxLibrary.I.music : null;
            Apply();
            if (src.clip != null) src.Play();
        }

        public static void Apply()
        {
            // Does nothing until a MusicManager has woken.
            if (inst == null) return;
            inst.src.volume = GameAudio.MusicMuted || GameAudio.MuteAll || GameAudio.BossQuiet ? 0f : GameAudio.Music;
        }
    }
}
