using System.IO;
using UnityEngine;

namespace WWFlyers
{
    /// On the camera: writes what the listener hears to a 16-bit WAV from Begin to End.
    /// Whatever the mix did not deliver is silence, so the file lasts as long as the recording.
    public class DemoWav : MonoBehaviour
    {
        readonly object gate = new object();
        BinaryWriter w;
        int rate, channels = 2;
        long frames;
        float t0;

        public void Begin(string path)
        {
            // Closes any recording still open first, so it gets its header before a new file
            // replaces it.
            End();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            lock (gate)   // the audio thread writes only after the header's room
            {
                rate = AudioSettings.outputSampleRate;
                t0 = Time.unscaledTime;
                frames = 0;
                w = new BinaryWriter(File.Create(path));
                w.Write(new byte[44]);   // the header goes in at End, when the length is known
            }
        }

        /// The listener's mix, on the audio thread.
        void OnAudioFilterRead(float[] data, int ch)
        {
            lock (gate)
            {
                if (w == null)
                    return;
                // The channel count is taken from the first buffer only, so the header's count
                // matches the samples written.
                if (frames == 0)
                    channels = ch;
                foreach (float s in data)
                    w.Write((short)(Mathf.Clamp(s, -1f, 1f) * 32767f));
                // Counts frames, not samples: 2048 floats in stereo are 1024 frames.
                frames += data.Length / ch;
            }
        }

        public void End()
        {
            lock (gate)
            {
                if (w == null)
                    return;
                // Pads with silence up to wall-clock length: 10 s at 48000 Hz wants 480000 frames,
                // whatever the mix delivered.
                long want = (long)((Time.unscaledTime - t0) * rate);
                for (; frames < want; frames++)
                    for (int c = 0; c < channels; c++)
                        w.Write((short)0);
                // The RIFF size fields are 32-bit; 480000 stereo frames are 480000 × 2 × 2 =
                // 1,920,000 bytes.
                int bytes = (int)(frames * channels * 2);
                w.Seek(0, SeekOrigin.Begin);
                // Char arrays write four raw bytes, where a string would be written
                // length-prefixed.
                w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)channels);
                w.Write(rate); w.Write(rate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(bytes);
                w.Dispose();
                w = null;
            }
        }
    }
}
