/*
 * Fire plays each shot on the next of twelve pooled audio sources in turn. When all are busy, the
 * source used twelve calls earlier restarts with the new clip, place, volume and pitch. The pool
 * is built on the first call, under a root that is kept across scene loads.
 */
using UnityEngine;

namespace WWFlyers
{
    /// Gunfire voices: a small ring of audio sources, one shot per call at a place; the oldest
    /// voice is cut short when all are busy.
    public static class GunVoices
    {
        static AudioSource[] pool;
        static int next;

        public static void Fire(AudioClip clip, Vector3 from, float volume, float minDist, float maxDist, float pitch, float spatialBlend)
        {
            if (clip == null || Application.isBatchMode) return;
            // If the first source has been destroyed, which Unity compares equal to null, the
            // whole pool is built again.
            if (pool == null || pool[0] == null)
            {
                var root = new GameObject("GunVoices");
                Object.DontDestroyOnLoad(root);
                pool = new AudioSource[12];
                for (int i = 0; i < pool.Length; i++)
                {
                    var go = new GameObject("g" + i);
                    go.transform.SetParent(root.transform, false);
                    var s = go.AddComponent<AudioSource>();
                    s.playOnAwake = false;
                    s.dopplerLevel = 0f;
                    Sfx.SetRolloff(s);
                    pool[i] = s;
                }
            }
            var v = pool[next];
            next = (next + 1) % pool.Length;
            v.transform.position = from;
            v.clip = clip;
            v.volume = volume;
            v.minDistance = minDist; v.maxDistance = maxDist;
            v.pitch = pitch;
            v.spatialBlend = spatialBlend;
            v.Play();
        }
    }
}
