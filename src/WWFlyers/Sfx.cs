/*
 * Plays positional one-shot sounds and sets up looping engine sources, with the main camera as the
 * listening point. Clips come from a SoundBank asset loaded lazily from Resources; Blast, PlaySet,
 * PlayVoice, Shot and PlaneHit filter by batch mode, listener distance and time gaps before
 * handing a clip to a single hidden Emitter object created on first use. The Emitter reuses a
 * fixed pool of AudioSources, can delay a sound by a coroutine, and dulls distant sounds through a
 * low-pass filter. Loop, SetRolloff and SetNear serve continuous sounds and share a cached custom
 * rolloff curve.
 */
using System.Collections;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Asset holding the clip sets; any array may be null or empty, in which case Pick yields null.
    /// </summary>
    public class SoundBank : ScriptableObject
    {
        public AudioClip[] propFighter, propBomber, tankMove, tankShot, cannonShot, cannonFar;
        public AudioClip[] bombBlast, buildingBlast, armorBlast, planeBlast, rumble, debris;
        public AudioClip[] flakBurst, flakFar, rifle, machineGun, turretGun, ricochet;
        public AudioClip[] propTypes;
        public AudioClip jetLoop, airshipProp;
        public AudioClip[] squadCharge;
        public AudioClip[] shoutsOwn;
        public AudioClip[] battleCries, hurtCries;
        public AudioClip gunPlane1, gunPlane2, gunFoot, gunVehicle, gunSmg, gunHeavy;
        public AudioClip[] sniperShots, rifleShots;
        public AudioClip[] metalHits;
        public AudioClip[] tankTracks, tankEngine, truckEngine, carEngine;
    }

    public static class Sfx
    {
        /// <summary>
        /// loaded is set before the Resources.Load call, so a missing asset leaves bank null and is
        /// not looked up again.
        /// </summary>
        static SoundBank bank; static bool loaded;

        public static SoundBank Bank
        {
            get { if (!loaded) { loaded = true; bank = Resources.Load<SoundBank>("SoundBank"); } return bank; }
        }

        /// <summary>Where hearing is taken from: the main camera.</summary>
        public static bool Listener(out Vector3 pos)
        {
            var cam = Camera.main;
            pos = Vector3.zero;
            // Blast, PlaySet, PlayVoice, Shot and Near return early or false when there is no main
            // camera.
            if (cam == null) return false;
            pos = cam.transform.position;
            return true;
        }

        /// <summary>The plane the camera is following, in chase or spectate, else null.</summary>
        public static Transform ViewedPlane()
        {
            var cam = Camera.main;
            if (cam == null) return null;
            var chase = cam.GetComponent<ChaseCamera>();
            // A chase camera with a target wins over the spectator camera; the spectator only
            // counts when it follows something whose kind is Plane.
            if (chase != null && chase.enabled && chase.target != null) return chase.target;
            var spec = cam.GetComponent<WWFlyers.SpectatorCam>();
            if (spec != null && spec.enabled && spec.Following != null && spec.Following.kind == TargetKind.Plane)
                return spec.Following.transform;
            return null;
        }

        static bool NearViewed(Vector3 p, float r)
        {
            var v = ViewedPlane();
            // Squared distances avoid a square root; for r = 8 the squared offset is compared
            // against 64.
            return v != null && (v.position - p).sqrMagnitude < r * r;
        }

        static AudioClip ClipFor(K k, float dist)
        {
            var b = Bank;
            if (b == null) return null;
            switch (k)
            {
                case K.Plane:   return Pick(b.planeBlast);
                case K.Building:return Pick(b.buildingBlast);
                case K.Armor:   return Pick(b.armorBlast);
                case K.Bomb: case K.ShellHit: return Pick(b.bombBlast);
                case K.ArtilleryHit: case K.CannonShot:
                    // Beyond 700 units (450 for flak) the far variants are used when that set has
                    // clips; otherwise the near set plays at any distance.
                    return Pick(dist > 700f && b.cannonFar != null && b.cannonFar.Length > 0 ? b.cannonFar : b.cannonShot);
                case K.Flak:    return Pick(dist > 450f && b.flakFar != null && b.flakFar.Length > 0 ? b.flakFar : b.flakBurst);
                case K.TankShot:return Pick(b.tankShot);
                case K.Rifle:   return Pick(b.rifle);
                case K.MG:      return Pick(b.machineGun);
                case K.Hit:     return Pick(b.ricochet);
                // TurretMG and any other kind fall through to the turret gun set.
                default:        return Pick(b.turretGun);
            }
        }

        static readonly float[] last = new float[16];   // per-kind throttle

        /// <summary>
        /// Cast to int as an index into last, so the enum has to stay within its 16 slots.
        /// </summary>
        public enum K { Plane, Building, Armor, Bomb, ShellHit, ArtilleryHit, Flak,
                        CannonShot, TankShot, Rifle, MG, TurretMG, Hit }

        class Emitter : MonoBehaviour
        {
            AudioSource[] pool;
            void Awake()
            {
                // Twenty-eight voices cap the overlapping one-shots; when all are busy, Go drops
                // the new sound.
                pool = new AudioSource[28];
                for (int i = 0; i < pool.Length; i++)
                {
                    var go = new GameObject("v" + i);
                    go.transform.SetParent(transform, false);
                    var s = go.AddComponent<AudioSource>();
                    s.playOnAwake = false;
                    s.spatialBlend = 1f;   // heard from where it happens
                    // Each voice carries its own low-pass filter, which Go retunes on every play.
                    go.AddComponent<AudioLowPassFilter>();
                    pool[i] = s;
                }
            }

            public void Play(AudioClip clip, Vector3 pos, float vol, float min, float max, float delay,
                             float pitchLo = 0.93f, float pitchHi = 1.07f)
            {
                if (clip == null) return;
                // Delays of 0.03 s or less play at once instead of starting a coroutine.
                if (delay > 0.03f) StartCoroutine(Later(clip, pos, vol, min, max, delay, pitchLo, pitchHi));
                else Go(clip, pos, vol, min, max, pitchLo, pitchHi);
            }

            /// <summary>
            /// WaitForSeconds runs on scaled time, so slowing or stopping timeScale also holds back
            /// delayed sounds.
            /// </summary>
            IEnumerator Later(AudioClip clip, Vector3 pos, float vol, float min, float max, float delay,
                              float pitchLo, float pitchHi)
            {
                yield return new WaitForSeconds(delay);
                Go(clip, pos, vol, min, max, pitchLo, pitchHi);
            }

            void Go(AudioClip clip, Vector3 pos, float vol, float min, float max,
                    float pitchLo, float pitchHi)
            {
                // Takes the first idle source in pool order; a source still playing its clip is
                // never cut off.
                foreach (var s in pool)
                {
                    if (s.isPlaying) continue;
                    s.transform.position = pos;
                    s.clip = clip;
                    s.volume = Mathf.Clamp01(vol);
                    s.minDistance = min; s.maxDistance = max;
                    s.pitch = Random.Range(pitchLo, pitchHi);
                    var lp = s.GetComponent<AudioLowPassFilter>();
                    // The cutoff falls linearly from 20000 Hz at the listener to 1800 Hz at 85% of
                    // max distance: with max 1500 and a sound 637.5 away the ratio is 0.5, giving
                    // 10900 Hz. Without a main camera the previous cutoff stays.
                    if (lp != null && Sfx.Listener(out var lpos))
                        lp.cutoffFrequency = Mathf.Lerp(20000f, 1800f,
                            Mathf.Clamp01(Vector3.Distance(lpos, pos) / (max * 0.85f)));
                    s.Play(); return;
                }
            }
        }

        static Emitter emitter;

        /// <summary>A blast at a place: it arrives later with distance, with a rumble and falling debris for the heavy ones.</summary>
        public static void Blast(K k, Vector3 pos, float volScale = 1f)
        {
            if (UnityEngine.Application.isBatchMode) return;
            if (!Listener(out var lpos)) return;
            float max, min, vol; bool delayed; float gap;
            // Range, volume, delay and throttle gap all come from Params, and anything beyond the
            // kind's max range is dropped.
            Params(k, out max, out min, out vol, out delayed, out gap);
            float dist = Vector3.Distance(lpos, pos);
            if (dist > max) return;
            int i = (int)k;
            // Throttles each kind in unscaled time, so a second bomb within 0.10 s of the last is
            // dropped. The stamp is written only once a clip is found, so a missing clip never
            // blocks later calls.
            if (Time.unscaledTime - last[i] < gap) return;
            var clip = ClipFor(k, dist);
            if (clip == null) return;
            last[i] = Time.unscaledTime;
            if (emitter == null) { var go = new GameObject("Sfx"); emitter = go.AddComponent<Emitter>(); }
            // Sound travels about 700 units per second, capped at 2.2 s: a blast 1050 away plays
            // 1.5 s late.
            float lag = delayed ? Mathf.Min(dist / 700f, 2.2f) : 0f;
            // Heavy kinds get a lower pitch band, 0.8 to 1.0 instead of 0.92 to 1.06.
            bool heavy = k == K.Bomb || k == K.Building || k == K.ArtilleryHit;
            emitter.Play(clip, pos, vol * volScale, min, max, lag, heavy ? 0.8f : 0.92f, heavy ? 1f : 1.06f);
            var b = Bank;
            // Within 60% of range, heavy blasts, armor and planes add a rumble 0.1 s behind the
            // main clip, at 0.8 of the volume for heavy kinds and 0.55 otherwise.
            if (b != null && dist < max * 0.6f && (heavy || k == K.Armor || k == K.Plane))
                if (b.rumble != null && b.rumble.Length > 0)
                    emitter.Play(Pick(b.rumble), pos, vol * volScale * (heavy ? 0.8f : 0.55f),
                                 min * 1.5f, max, lag + 0.1f, 0.78f, 0.95f);
            // Building blasts within half range add debris 85% of the time, landing 0.35 to 0.9 s
            // after the blast and audible only to 70% of the range.
            if (b != null && dist < max * 0.5f && k == K.Building && b.debris != null && b.debris.Length > 0 && Random.value < 0.85f)
                emitter.Play(Pick(b.debris), pos, vol * volScale * 0.65f, min, max * 0.7f,
                             lag + Random.Range(0.35f, 0.9f), 0.88f, 1.1f);
        }

        /// <summary>One random take from a set, played at a place.</summary>
        public static void PlaySet(AudioClip[] set, Vector3 pos, float vol, float max = 600f)
        {
            // Unlike Blast there is no throttle and no travel delay, and min distance is fixed at
            // 30.
            if (UnityEngine.Application.isBatchMode || set == null || set.Length == 0) return;
            if (!Listener(out var lpos)) return;
            if (Vector3.Distance(lpos, pos) > max) return;
            if (emitter == null) { var go = new GameObject("Sfx"); emitter = go.AddComponent<Emitter>(); }
            emitter.Play(Pick(set), pos, vol, 30f, max, 0f, 0.93f, 1.07f);
        }

        /// <summary>
        /// Same path as PlaySet but with a caller-given min distance and a slightly wider pitch
        /// spread.
        /// </summary>
        public static void PlayVoice(AudioClip[] set, Vector3 pos, float vol, float min, float max)
        {
            if (UnityEngine.Application.isBatchMode || set == null || set.Length == 0) return;
            if (!Listener(out var lpos)) return;
            if (Vector3.Distance(lpos, pos) > max) return;
            if (emitter == null) { var go = new GameObject("Sfx"); emitter = go.AddComponent<Emitter>(); }
            emitter.Play(Pick(set), pos, vol, min, max, 0f, 0.92f, 1.08f);
        }

        /// <summary>One round fired. Each kind of gun has its own voice.</summary>
        public static void Shot(Vector3 from, float speed, float width)
        {
            // Rounds 0.25 wide or more count as cannon fire and go through Blast, taking its
            // throttle, delay and blast mix.
            if (width >= 0.25f) { Blast(K.CannonShot, from, 0.7f); return; }
            if (UnityEngine.Application.isBatchMode) return;
            if (!Listener(out var lpos)) return;
            var b = Bank;
            if (b == null) return;
            float dSq = (lpos - from).sqrMagnitude;
            // Muzzle speed picks the gun voice by band: under 240 vehicle gun, then rifle below
            // 285, sniper below 300, SMG below 325, heavy gun below 360, and faster rounds use the
            // current era's plane gun. Each band has its own hearing radius.
            if (speed < 240f) { if (dSq < 260f * 260f) GunVoices.Fire(b.gunVehicle, from, 0.5f, 15f, 260f, 1f, 1f); return; }
            // The emitter is created here because RifleShot uses it without checking.
            if (speed < 285f) { if (dSq < 220f * 220f && b.rifleShots != null && b.rifleShots.Length > 0)
                { if (emitter == null) { var g = new GameObject("Sfx"); emitter = g.AddComponent<Emitter>(); } RifleShot(b, from); } return; }
            if (speed < 300f) { if (dSq < 600f * 600f && b.sniperShots != null && b.sniperShots.Length > 0)
                { if (emitter == null) { var g = new GameObject("Sfx"); emitter = g.AddComponent<Emitter>(); }
                  emitter.Play(Pick(b.sniperShots), from, 0.95f, 25f, 600f, 0f, 0.95f, 1.03f); } return; }
            // Falls back to the foot-soldier gun when the bank has no SMG or heavy clip.
            if (speed < 325f) { if (dSq < 300f * 300f) GunVoices.Fire(b.gunSmg != null ? b.gunSmg : b.gunFoot, from, 0.8f, 14f, 300f, 1f, 1f); return; }
            if (speed < 360f) { if (dSq < 340f * 340f) GunVoices.Fire(b.gunHeavy != null ? b.gunHeavy : b.gunFoot, from, 0.9f, 18f, 340f, 0.95f, 1f); return; }
            // Plane guns within 30 units of the viewed plane play at volume 1 with min distance
            // 40, instead of 0.7 and 22.
            bool near = NearViewed(from, 30f);
            if (dSq < 380f * 380f) GunVoices.Fire(MatchRules.CurrentEra == Era.WW2 ? b.gunPlane2 : b.gunPlane1, from,
                    near ? 1f : 0.7f, near ? 40f : 22f, 380f, near ? 0.86f : 0.92f, near ? 0.45f : 1f);
        }

        static void RifleShot(SoundBank b, Vector3 from)
        {
            // A single 0.07 s gap for all rifle cracks, separate from the per-kind throttle in
            // last.
            if (Time.unscaledTime - lastRifle < 0.07f) return;
            lastRifle = Time.unscaledTime;
            emitter.Play(Pick(b.rifleShots), from, 0.45f, 10f, 220f, 0f, 0.9f, 1.08f);
        }

        static float lastRifle;   // cap on how many rifle cracks reach you at once

        /// <summary>A round striking the viewed plane has a voice of its own.</summary>
        public static void PlaneHit(Vector3 pos, float amount)
        {
            // Only amounts below 60 within 8 units of the viewed plane make this sound.
            if (amount >= 60f || !NearViewed(pos, 8f) || UnityEngine.Application.isBatchMode) return;
            var b = Bank;
            if (b != null && b.metalHits != null && b.metalHits.Length > 0)
            {
                // Metal hits are limited to one per 0.03 s; without metal clips the ricochet set
                // plays through Blast instead.
                if (Time.unscaledTime - lastMetal < 0.03f) return;
                lastMetal = Time.unscaledTime;
                if (emitter == null) { var go = new GameObject("Sfx"); emitter = go.AddComponent<Emitter>(); }
                emitter.Play(Pick(b.metalHits), pos, 0.95f, 25f, 120f, 0f, 0.9f, 1.1f);
            }
            else Blast(K.Hit, pos);
        }

        static float lastMetal;

        static void Params(K k, out float max, out float min, out float vol, out bool delay, out float gap)
        {
            // max is both the hearing range used by the distance checks and the AudioSource max
            // distance; min is the AudioSource min distance.
            switch (k)
            {
                case K.Plane:         max = 1500f; min = 40f; vol = 0.8f;  delay = true;  gap = 0.12f; break;
                case K.Building:      max = 1200f; min = 40f; vol = 0.8f; delay = true;  gap = 0.14f; break;
                case K.Armor:         max = 1000f; min = 35f; vol = 0.75f; delay = true;  gap = 0.12f; break;
                case K.Bomb:          max = 1400f; min = 40f; vol = 0.85f; delay = true;  gap = 0.10f; break;
                case K.ShellHit:      max = 800f;  min = 30f; vol = 0.6f;  delay = true;  gap = 0.12f; break;
                case K.ArtilleryHit:  max = 1800f; min = 50f; vol = 0.85f; delay = true;  gap = 0.15f; break;
                case K.Flak:          max = 800f;  min = 30f; vol = 0.55f; delay = true;  gap = 0.18f; break;
                case K.CannonShot:    max = 1500f; min = 50f; vol = 0.8f;  delay = true;  gap = 0.15f; break;
                case K.TankShot:      max = 900f;  min = 40f; vol = 0.7f;  delay = true;  gap = 0.15f; break;
                case K.Rifle:         max = 90f;   min = 10f; vol = 0.25f;  delay = false; gap = 0.12f; break;
                case K.Hit:           max = 70f;   min = 8f;  vol = 0.55f;  delay = false; gap = 0.08f; break;
                case K.MG:            max = 120f;  min = 12f; vol = 0.5f; delay = false; gap = 0.06f; break;
                default:              max = 120f;  min = 12f; vol = 0.3f;  delay = false; gap = 0.10f; break;
            }
            // For example, a bomb's 0.85 becomes 0.425 at the default BlastMix of 0.5.
            switch (k)
            {
                case K.Rifle: case K.Hit:
                    break;
                case K.MG: case K.TurretMG:
                    break;
                default:  // blasts are scaled by the blast mix
                    vol *= BlastMix;
                    break;
            }
        }

        static AnimationCurve rolloff;
        public static float BlastMix = 0.50f;   // blast clips are eased back by this
        public static AnimationCurve Rolloff
        {
            get
            {
                if (rolloff != null) return rolloff;
                // Thirteen keys at x = 0, 1/12 … 1 with y = (1 - x)^2.4, so the curve starts at 1,
                // is about 0.19 at x = 0.5 and reaches 0 at 1. It is built once and then cached.
                var keys = new Keyframe[13];
                for (int i = 0; i < keys.Length; i++)
                {
                    float x = i / 12f;
                    keys[i] = new Keyframe(x, Mathf.Pow(1f - x, 2.4f));
                }
                rolloff = new AnimationCurve(keys);
                // Tangents are smoothed after construction to round the curve between keys.
                for (int i = 0; i < keys.Length; i++) rolloff.SmoothTangents(i, 0);
                return rolloff;
            }
        }

        /// <summary>A gentler rolloff for engines.</summary>
        static AnimationCurve engineRolloff;
        public static AnimationCurve EngineRolloff
        {
            get
            {
                if (engineRolloff != null) return engineRolloff;
                var keys = new Keyframe[13];
                for (int i = 0; i < keys.Length; i++)
                {
                    float x = i / 12f;
                    // Exponent 1.4 keeps engines louder farther out: about 0.38 at x = 0.5,
                    // against 0.19 for Rolloff.
                    keys[i] = new Keyframe(x, Mathf.Pow(1f - x, 1.4f));
                }
                engineRolloff = new AnimationCurve(keys);
                for (int i = 0; i < keys.Length; i++) engineRolloff.SmoothTangents(i, 0);
                return engineRolloff;
            }
        }

        /// <summary>
        /// Returns null for a null or empty set, which Emitter.Play then ignores.
        /// </summary>
        static AudioClip Pick(AudioClip[] set)
        {
            if (set == null || set.Length == 0) return null;
            return set[Random.Range(0, set.Length)];
        }

        // gives a source the shared custom rolloff curve
        public static void SetRolloff(AudioSource s)
        {
            s.rolloffMode = AudioRolloffMode.Custom;
            s.SetCustomCurve(AudioSourceCurveType.CustomRolloff, Rolloff);
        }

        /// <summary>
        /// Adds a looping 3D source to the given object with the shared rolloff and no Doppler, but
        /// does not start it; SetNear starts it when near. clip must not be null because its length
        /// is read.
        /// </summary>
        public static AudioSource Loop(GameObject on, AudioClip clip, float volume, float pitch,
                                       float min, float max)
        {
            var src = on.AddComponent<AudioSource>();
            src.clip = clip;
            src.loop = true;
            src.spatialBlend = 1f;
            SetRolloff(src);
            src.playOnAwake = false;
            src.minDistance = min;
            src.maxDistance = max;
            src.dopplerLevel = 0f;
            src.volume = volume;
            src.pitch = pitch;
            // The start offset stays within the first 90% of the clip.
            src.time = Random.value * clip.length * 0.9f;  // nobody's engines start together
            return src;
        }

        /// <summary>
        /// False when there is no main camera, as well as when the listener is at or beyond range.
        /// </summary>
        public static bool Near(Vector3 pos, float range)
        {
            return Listener(out var lpos) && (lpos - pos).sqrMagnitude < range * range;
        }

        /// <summary>Turns a source on or off; when turned on it restarts at a random point.</summary>
        public static void SetNear(AudioSource s, bool near)
        {
            if (s == null) return;
            // Disabling stops the source; the enabled flag is only written when it changes.
            if (s.enabled != near) s.enabled = near;
            // A re-enabled source resumes at a random offset rather than from the start, as in
            // Loop.
            if (near && !s.isPlaying && s.clip != null) { s.time = Random.value * s.clip.length * 0.9f; s.Play(); }
        }
    }
}
