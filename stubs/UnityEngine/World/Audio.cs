// Stand-in for Unity's audio: sources keep their settings and play silently for the clip's real length; clips keep their length.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A source's position is never advanced by a mixer; it is worked out on each read from the
    /// unscaled time of the last Play or seek, scaled by the absolute pitch, which is held at no
    /// less than 1e-4.
    /// </summary>
    public enum AudioRolloffMode { Logarithmic, Custom }
    public enum AudioSourceCurveType { CustomRolloff }

    public partial class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        /// <summary>
        /// The stream flag is ignored in this stub, while Unity uses it to create a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public partial class AudioSource : Behaviour
    {
        float startAt, startPos, oneShotUntil; bool playing, seeked;
        Dictionary<AudioSourceCurveType, AnimationCurve> curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public int priority { get; set; } = 128;

        static float Now => Time.unscaledTime;
        float Rate => Mathf.Abs(pitch) < 1e-4f ? 1e-4f : Mathf.Abs(pitch);
        bool ClipPlaying => playing && clip != null && (loop || startPos + (Now - startAt) * Rate < clip.length);
        public bool isPlaying => ClipPlaying || Now < oneShotUntil;
        public float time
        {
            get { if (clip == null || clip.length <= 0f) return 0f; if (!playing) return startPos; float t = startPos + (Now - startAt) * Rate; return loop ? t % clip.length : Mathf.Min(t, clip.length); }
            set { startPos = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f; startAt = Now; seeked = true; }
        }
        public void Play() { if (!isActiveAndEnabled) return; if (!seeked) startPos = 0f; seeked = false; playing = true; startAt = Now; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            // volumeScale is ignored in this stub, while Unity scales the one-shot's loudness by
            // it.
            if (clip != null && isActiveAndEnabled) oneShotUntil = Mathf.Max(oneShotUntil, Now + clip.length / Rate);
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var s = go.AddComponent<AudioSource>();
            s.clip = clip; s.spatialBlend = 1f; s.volume = volume; s.Play();
            Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            curves = new Dictionary<AudioSourceCurveType, AnimationCurve>(curves) { [type] = curve };
        }
        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { if (playing) { startPos = 0f; playing = false; } oneShotUntil = 0f; }
    }

    public partial class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public static partial class AudioSettings
    {
        /// <summary>
        /// This stub always reports 48000, while Unity reports the rate of the actual output
        /// device.
        /// </summary>
        public static int outputSampleRate => 48000;
    }
}
