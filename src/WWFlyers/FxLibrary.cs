using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// The effects catalog (explosion, fire and smoke prefabs, a few clips; I is set in Awake)
    /// and the helpers every blast, shot, impact and wreck goes through. Sounds go through Sfx.
    public class FxLibrary : MonoBehaviour
    {
        /// <summary>
        /// Null until Awake runs; every static helper checks it and makes no effect while it is
        /// null.
        /// </summary>
        public static FxLibrary I { get; private set; }

        public GameObject explosionBig, explosionNapalm, explosionNuke, explosionSmall;
        public GameObject muzzleFlash, hitSpark, fireLoop, smokeTrail;
        public AudioClip notify, bombDrop, bombWhistle, music;

        /// <summary>
        /// Static, so it outlives any one FxLibrary; entries may already be destroyed by their own
        /// timers.
        /// </summary>
        static readonly List<GameObject> wrecks = new List<GameObject>();   // hulks and debris, until ClearWrecks

        void Awake() { I = this; }

        /// A one-off effect at a place, gone after life seconds. Null without a prefab (or a screen).
        public static GameObject Spawn(GameObject prefab, Vector3 pos, float life, float scale = 1f)
        {
            // With no screen nothing is made, so callers must accept a null result.
            if (prefab == null || Application.isBatchMode) return null;
            GameObject go = Instantiate(prefab, pos, prefab.transform.rotation);
            Scale(go, scale);
            Destroy(go, life);
            return go;
        }

        /// A lasting effect riding on something (smoke, fire), scaled with it.
        public static GameObject Attach(GameObject prefab, Transform to, Vector3 local, float scale)
        {
            if (prefab == null || Application.isBatchMode) return null;
            // Parented and given no lifetime, so it moves with the target and lasts until the
            // target is destroyed.
            GameObject go = Instantiate(prefab, to);
            go.transform.localPosition = local;
            Scale(go, scale);
            return go;
        }

        static void Scale(GameObject go, float scale)
        {
            go.transform.localScale = Vector3.one * scale;
            // Hierarchy mode lets the root's scale, and any parent's, reach child particle
            // systems; otherwise the localScale set above would not resize them.
            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>())
            {
                var main = ps.main; main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
        }

        static void Keep(GameObject go, float life)
        {
            // Destroyed objects compare equal to null, so dead entries are dropped here and the
            // list does not keep growing.
            wrecks.RemoveAll(w => w == null);
            wrecks.Add(go);
            Destroy(go, life);
        }

        /// A body's death: its own effect, then a plane's carcass or a tank's or gun's hulk.
        public static void Explode(Vector3 pos, GameObject deathFx, TargetKind kind)
        {
            Spawn(deathFx, pos, 8f);
            if (kind == TargetKind.Plane)
            {
                // When TryPlay returns true, the generic fireball and plane boom are skipped.
                if (!AirshipMarker.TryPlay(pos) && I != null) { Spawn(I.explosionBig, pos, 6f, 3f); PlayPlaneBoom(null, pos); }
            }
            else if (kind == TargetKind.Tank || kind == TargetKind.Gun)
            {
                // Fallback is tried only when FindNear fails; if both fail there is no hulk, but
                // the crater and blast still happen.
                if (WreckSource.FindNear(pos, kind, out var info) || WreckSource.Fallback(kind, out info))
                    Keep(Wreck.Make(info, pos, kind), 120f);
                // Crater radius: 7 for a tank, 5 for a gun.
                Crater.Make(pos, kind == TargetKind.Tank ? 7f : 5f);
                if (I != null) Spawn(I.explosionBig, pos + Vector3.up * 2f, 6f, kind == TargetKind.Tank ? 3f : 2f);
                // Kinds other than Plane, Tank and Gun get only deathFx.
                Sfx.Blast(Sfx.K.Armor, pos);
            }
        }

        /// A heavy blast: the big fireball, a dark puff and flung pieces.
        public static void BigBlast(Vector3 pos, float scale)
        {
            if (I == null) return;
            Spawn(I.explosionBig, pos, 8f, scale);
            Spawn(I.explosionSmall, pos + Vector3.up * scale, 6f, scale * 1.5f);
            // Four pieces; only the first smokes and none burn. At scale 1 each flies up at 3 to
            // 7.2 and sideways at up to 6 per axis.
            for (int k = 0; k < 4; k++)
                I.SpawnDebris(pos, new Vector3(Random.Range(-1f, 1f), Random.Range(0.5f, 1.2f), Random.Range(-1f, 1f)) * 6f * scale,
                    Vector3.one * Random.Range(0.2f, 0.5f) * scale, false, k == 0);
        }

        public static void BombImpact(Vector3 pos, float scale) => Impact(pos, true, scale, 2.4f, Sfx.K.Bomb);
        public static void ShellImpact(Vector3 pos, float scale) => Impact(pos, true, scale, 1.6f, Sfx.K.ArtilleryHit);
        public static void TankShellImpact(Vector3 pos, float scale) => Impact(pos, false, scale, 1.1f, Sfx.K.ShellHit);

        // A round going off: fireball and smoke, a scorch if it burst on the ground, and the bang.
        static void Impact(Vector3 pos, bool big, float scale, float crater, Sfx.K k)
        {
            if (I != null)
            {
                Spawn(big ? I.explosionBig : I.explosionSmall, pos, 6f, scale);
                Spawn(I.explosionSmall, pos + Vector3.up * scale, 5f, scale);
            }
            // Only bursts less than 3 above the terrain leave a scorch. A bomb at scale 1 gives a
            // crater of 2.4.
            if (pos.y - BattleCatalog.TerrainHeight(pos.x, pos.z) < 3f) Crater.Make(pos, scale * crater);
            Sfx.Blast(k, pos);
        }

        /// A gun's report: the flash and a puff of smoke at the muzzle, and the bang.
        public static void MuzzleBlast(Vector3 pos, Vector3 dir, float scale)
        {
            if (I != null)
            {
                var flash = Spawn(I.muzzleFlash, pos, 0.5f, scale * 3f);
                // LookRotation of a zero vector is invalid. With zero dir the puff below also sits
                // right at pos.
                if (flash != null && dir.sqrMagnitude > 0f) flash.transform.rotation = Quaternion.LookRotation(dir);
                Spawn(I.explosionSmall, pos + dir.normalized * 2f * scale, 3f, scale);
            }
            // Scales strictly between 0.9 and 1.2 sound as a tank shot and all others as a cannon;
            // volume is capped at 1.
            Sfx.Blast(scale > 0.9f && scale < 1.2f ? Sfx.K.TankShot : Sfx.K.CannonShot, pos, Mathf.Min(scale, 1f));
        }

        public static void AttachShellSmoke(Transform t)
        {
            if (I != null) Attach(I.smokeTrail, t, Vector3.zero, 0.35f);
        }

        /// The falling bomb's whistle, riding with it.
        public static void AttachBombWhistle(GameObject go)
        {
            if (I == null || I.bombWhistle == null || Application.isBatchMode) return;
            // The source is added to the bomb itself, so the whistle follows it and ends when the
            // bomb is destroyed.
            Source(go, I.bombWhistle, 0.9f, 20f, 700f).Play();
        }

        public static void Play(AudioClip clip, Vector3 pos, float vol)
        {
            if (clip == null || Application.isBatchMode) return;
            var go = new GameObject("Fx Sound");
            go.transform.position = pos;
            Source(go, clip, vol, 15f, 600f).Play();
            // The extra 0.1 s lets the clip finish before its object goes.
            Destroy(go, clip.length + 0.1f);
        }

        static AudioSource Source(GameObject go, AudioClip clip, float vol, float min, float max)
        {
            var s = go.AddComponent<AudioSource>();
            s.clip = clip; s.volume = vol; s.spatialBlend = 1f;
            // Doppler is off so fast-moving sources keep their pitch.
            s.minDistance = min; s.maxDistance = max; s.dopplerLevel = 0f;
            Sfx.SetRolloff(s);
            return s;
        }

        // Blast sounds: the clip given, else the bank's through Sfx (throttled per kind); an unthrottled
        // one (a boom right after another) takes a take of the set at once.
        public static void PlayPlaneBoom(AudioClip clip, Vector3 pos, float vol = 1f, bool throttled = true)
            => Boom(Sfx.K.Plane, Sfx.Bank != null ? Sfx.Bank.planeBlast : null, clip, pos, vol, throttled);
        public static void PlayFlakBoom(AudioClip clip, Vector3 pos, float vol, bool throttled)
            => Boom(Sfx.K.Flak, Sfx.Bank != null ? Sfx.Bank.flakBurst : null, clip, pos, vol, throttled);
        public static void PlayBuildingBoom(AudioClip clip, Vector3 pos, float vol, bool throttled)
            => Boom(Sfx.K.Building, Sfx.Bank != null ? Sfx.Bank.buildingBlast : null, clip, pos, vol, throttled);

        static void Boom(Sfx.K k, AudioClip[] set, AudioClip clip, Vector3 pos, float vol, bool throttled)
        {
            // A random take is picked only when no clip is given and the call is unthrottled. A
            // throttled call with no clip goes to Sfx.Blast.
            if (clip == null && !throttled && set != null && set.Length > 0) clip = set[Random.Range(0, set.Length)];
            if (clip == null) { Sfx.Blast(k, pos, vol); return; }
            // The 1500 cut-off matches the source's max distance below.
            if (Application.isBatchMode || !Sfx.Near(pos, 1500f)) return;
            var go = new GameObject("Fx Boom");
            go.transform.position = pos;
            Source(go, clip, vol * Sfx.BlastMix, 40f, 1500f).Play();
            Destroy(go, clip.length + 0.1f);
        }

        /// A piece of wreckage flung out: it tumbles down, maybe burning or smoking, and lies a while.
        public void SpawnDebris(Vector3 pos, Vector3 vel, Vector3 size, bool burning, bool smoking)
        {
            if (Application.isBatchMode) return;
            var go = new GameObject("Debris");
            go.transform.position = pos;
            var piece = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The collider is removed; motion comes only from Debris.Update, not physics.
            Destroy(piece.GetComponent<Collider>());
            piece.transform.SetParent(go.transform, false);
            piece.transform.localScale = size;
            piece.GetComponent<Renderer>().material.color = new Color(0.15f, 0.13f, 0.11f);
            // A 0.3 cube has magnitude about 0.52, giving 0.16, which is clamped to 0.3. Effects
            // range from 0.3 to 2.
            float s = Mathf.Clamp(size.magnitude * 0.3f, 0.3f, 2f);
            if (burning) Attach(fireLoop, go.transform, Vector3.zero, s);
            if (smoking) Attach(smokeTrail, go.transform, Vector3.zero, s);
            var d = go.AddComponent<Debris>();
            d.vel = vel; d.spin = Random.onUnitSphere * Random.Range(90f, 400f);
            Keep(go, 25f);
        }

        public static void ClearWrecks()
        {
            foreach (GameObject w in wrecks) if (w != null) Destroy(w);
            wrecks.Clear();
        }

        class Debris : MonoBehaviour
        {
            public Vector3 vel, spin;
            bool down;

            void Update()
            {
                // Once landed, a piece stays still (no bounce, no spin) until it is destroyed.
                if (down) return;
                float dt = Time.deltaTime;
                vel.y -= 9.81f * dt;
                Vector3 p = transform.position + vel * dt;
                transform.Rotate(spin * dt, Space.World);
                float ground = BattleCatalog.TerrainHeight(p.x, p.z);
                // The piece is snapped to the terrain height at its new x and z.
                if (p.y <= ground) { p.y = ground; down = true; }
                transform.position = p;
            }
        }
    }
}
