/*
 * BomberDrone.Tick runs at most once every 1.5 seconds, and never in batch mode. It gives each
 * living unit in Damageable.All one engine-sound component: BomberDrone for bombers, PlaneProp for
 * other planes and TankRumble for tanks. Each component builds looping AudioSources with Sfx.Loop
 * in Start. Every 0.4 to 0.6 s it asks Sfx.Near whether the unit is within its range and passes
 * the answer to Sfx.SetNear. PlaneProp sets pitch from speed or throttle, and TankRumble sets
 * volume and pitch from speed measured by position change.
 */
using UnityEngine;
namespace WWFlyers
{
    // Engine drone for bombers and airships. Tick also scans the units now and then and adds
    // PlaneProp to other planes and TankRumble to tanks.
    public class BomberDrone : MonoBehaviour
    {
        /// <summary>
        /// Loaded once on first use and shared by every instance.
        /// </summary>
        static AudioClip low, high;
        /// <summary>
        /// Static, so the 1.5-second limit holds for all callers together.
        /// </summary>
        static float nextScan;
        AudioSource[] srcs;
        float nextCheck;
        const float Range = 800f;

        public static void Tick()
        {
            if (Application.isBatchMode || Time.time < nextScan) return;
            nextScan = Time.time + 1.5f;
            foreach (Damageable d in Damageable.All)
            {
                if (d == null || d.Dead) continue;
                if (d.kind == TargetKind.Plane)
                {
                    // The GetComponent checks stop later scans from adding duplicates. A bomber
                    // gets only BomberDrone, never PlaneProp.
                    if (EscortDirector.IsBomberPlane(d))
                    { if (d.GetComponent<BomberDrone>() == null) d.gameObject.AddComponent<BomberDrone>(); }
                    else if (d.GetComponent<PlaneProp>() == null) d.gameObject.AddComponent<PlaneProp>();
                }
                else if (d.kind == TargetKind.Tank && d.GetComponent<TankRumble>() == null)
                    d.gameObject.AddComponent<TankRumble>();
            }
        }

        void Start()
        {
            if (low == null) low = Resources.Load<AudioClip>("Sounds/BomberDroneLow");
            if (high == null) high = Resources.Load<AudioClip>("Sounds/BomberDroneHigh");
            // One random value detunes every layer together. With 0.5, the airship path plays
            // airshipProp at 0.97 and the low drone at 0.65.
            float detune = Random.value;
            var list = new System.Collections.Generic.List<AudioSource>();
            var bank = Sfx.Bank;
            AirshipMarker am = GetComponent<AirshipMarker>();
            // The airship layers are used only when the bank has an airshipProp clip; otherwise an
            // airship gets the bomber layers.
            if (am != null && am.def != null && am.def.airship && bank != null && bank.airshipProp != null)
            {
                list.Add(Sfx.Loop(gameObject, bank.airshipProp, 0.55f, 0.92f + detune * 0.1f, 40f, Range));
                if (low != null) list.Add(Sfx.Loop(gameObject, low, 0.3f, 0.62f + detune * 0.06f, 40f, Range));
            }
            else
            {
                if (low != null) list.Add(Sfx.Loop(gameObject, low, 0.6f, 0.62f + detune * 0.06f, 40f, Range));
                if (high != null) list.Add(Sfx.Loop(gameObject, high, 0.25f, 0.48f + detune * 0.05f, 40f, Range));
                if (bank != null && bank.propBomber != null && bank.propBomber.Length > 0)   // airframe turbulence bed
                    list.Add(Sfx.Loop(gameObject, bank.propBomber[Random.Range(0, bank.propBomber.Length)],
                        0.3f, 0.75f + detune * 0.1f, 40f, Range));
            }
            srcs = list.ToArray();
            foreach (AudioSource a in srcs) a.Play();
        }
        void Update()
        {
            if (srcs == null || Time.time < nextCheck) return;
            // The staggered 0.4 to 0.6 s interval spreads the distance checks of many units over
            // different frames.
            nextCheck = Time.time + 0.4f + Random.value * 0.2f;
            bool on = Sfx.Near(transform.position, Range);
            foreach (AudioSource a in srcs) Sfx.SetNear(a, on);
        }
    }

    // Piston engine drone, RPM tracking the throttle/speed. Added per plane by BomberDrone.Tick.
    public class PlaneProp : MonoBehaviour
    {
        /// <summary>
        /// Default pitch range. Start replaces it for jets, and then again for the player's own
        /// plane.
        /// </summary>
        float pitchLo = 0.85f, pitchHi = 1.45f;
        AudioSource src;
        PlaneController pc;
        float detune, nextCheck, rev;
        /// <summary>
        /// True when this object is MatchManager's PlayerPlane.
        /// </summary>
        bool own;
        const float Range = 520f;

        void Start()
        {
            SoundBank bank = Sfx.Bank;
            // With no fighter clips the component disables itself, and src stays null.
            if (bank == null || bank.propFighter == null || bank.propFighter.Length == 0) { enabled = false; return; }
            pc = GetComponent<PlaneController>();
            detune = Random.Range(0.97f, 1.03f);
            AirshipMarker am = GetComponent<AirshipMarker>();
            PlaneDef d = am != null ? am.def : null;
            AudioClip clip = bank.propFighter[Random.Range(0, bank.propFighter.Length)];
            // Jets are found by name. Other known types pick a clip by catalogue type index,
            // wrapped by the clip count.
            if (d != null && IsJet(d) && bank.jetLoop != null) { clip = bank.jetLoop; pitchLo = 0.9f; pitchHi = 1.2f; }
            else if (d != null && bank.propTypes != null && bank.propTypes.Length > 0 && PlaneCatalog.I != null)
                clip = bank.propTypes[PlaneCatalog.I.TypeIndex(d) % bank.propTypes.Length];
            GameObject pp = MatchManager.I != null ? MatchManager.I.PlayerPlane : null;
            own = pp == gameObject;
            src = Sfx.Loop(gameObject, clip, own ? 0.8f : 1f, detune, own ? 30f : 60f, Range);
            // In Unity a lower number is a higher priority, so the player's engine (20) wins over
            // others (60).
            src.priority = own ? 20 : 60;
            if (own)
            {
                src.spatialBlend = 0.65f;   // partly 2D so the player's own engine stays present
                pitchLo = 0.7f; pitchHi = 1.55f;   // in the third-person chase cam
            }
            else
            {
                src.SetCustomCurve(AudioSourceCurveType.CustomRolloff, Sfx.EngineRolloff);
                src.dopplerLevel = 0.8f;
            }
            src.Play();
        }
        void Update()
        {
            if (src == null) return;
            if (Time.time >= nextCheck)
            {
                nextCheck = Time.time + 0.4f + Random.value * 0.2f;
                bool on = Sfx.Near(transform.position, Range);
                Sfx.SetNear(src, on);
            }
            if (!src.enabled) return;   // far away: inaudible, sustained loop dormant
            // k is speed mapped to 0 to 1 between the controller's limits, or 0.5 with no
            // controller.
            float k = pc != null ? Mathf.InverseLerp(pc.minSpeed, pc.maxSpeed, pc.speed) : 0.5f;
            // For the player, throttle weighs 60%: throttle 1 at k = 0.25 gives 0.7.
            if (own && pc != null) k = 0.6f * Mathf.Clamp01(pc.throttle) + 0.4f * k;
            // rev changes by at most 1.5 per second, so a full sweep takes about 0.67 s.
            rev = Mathf.MoveTowards(rev, k, Time.deltaTime * 1.5f);
            // With the default range, rev = 0.5 gives pitch 1.15 times the detune.
            src.pitch = Mathf.Lerp(pitchLo, pitchHi, rev) * detune;
        }
        static bool IsJet(PlaneDef d)
        {
            return d.name.Contains("262") || d.name.ToLowerInvariant().Contains("jet");
        }
    }

    // Tank hum: a low idle growl plus a movement-driven rumble and tracks/whine layer. Speed comes
    // from position deltas, so it works the same for enemies, the player's tank and AI teammates.
    public class TankRumble : MonoBehaviour
    {
        AudioSource engine, tracks;
        Vector3 last;
        float move;
        float nextCheck;   // distant units skip sustained loops entirely
        float idleVol, runVol;
        const float Range = 420f;

        void Start()
        {
            SoundBank bank = Sfx.Bank;
            if (bank == null) { enabled = false; return; }
            // Uses the first child's name, or its own, in lower case. "(clone)" is removed so
            // instances hash like their prefab, and the same name picks the same clips.
            string n = transform.childCount > 0 ? transform.GetChild(0).name.ToLowerInvariant() : name.ToLowerInvariant();
            int v = Mathf.Abs(n.Replace("(clone)", "").GetHashCode());
            bool truck = GetComponent<TransportMark>() != null;
            // Light wheeled transports get the car engine line. Transports have no tracks layer,
            // except tracked carriers such as the half-track.
            bool pureWheeled = truck && (n.Contains("car") || n.Contains("jeep") || n.Contains("kubel") || n.Contains("staff"));
            bool tracked = n.Contains("halftrack") || n.Contains("half_track") || n.Contains("half-track");
            bool useTracks = !truck || tracked;
            AudioClip[] engArr = pureWheeled ? bank.carEngine : truck ? bank.truckEngine : bank.tankEngine;
            if (engArr != null && engArr.Length > 0)
            {
                engine = Sfx.Loop(gameObject, engArr[v % engArr.Length], 0.9f,
                    (pureWheeled ? 1.05f : truck ? 0.95f : 0.8f) * Random.Range(0.97f, 1.03f), 30f, Range);
                engine.priority = 70;
                engine.Play();
            }
            if (useTracks && bank.tankTracks != null && bank.tankTracks.Length > 0)
            {
                // Dividing by 7 makes the tracks clip choice differ from the engine clip choice.
                // Volume starts at 0 and Update raises it.
                tracks = Sfx.Loop(gameObject, bank.tankTracks[(v / 7) % bank.tankTracks.Length], 0f,
                    Random.Range(0.94f, 1.06f), 30f, Range);
                tracks.priority = 75;
                tracks.Play();
            }
            // Cars are quietest, then trucks, then tanks, both at idle and when moving.
            idleVol = pureWheeled ? 0.5f : truck ? 0.65f : 0.75f;
            runVol = pureWheeled ? 0.8f : truck ? 0.9f : 1f;
            last = transform.position;
        }
        void Update()
        {
            // Speed from displacement. The 0.001 floor avoids dividing by zero when deltaTime is
            // 0.
            float sp = (transform.position - last).magnitude / Mathf.Max(Time.deltaTime, 0.001f);
            last = transform.position;
            // 6 u/s counts as full movement: at 3 u/s, move eases toward 0.5 at a rate set by 2 ×
            // deltaTime.
            move = Mathf.Lerp(move, Mathf.Clamp01(sp / 6f), Time.deltaTime * 2f);
            if (Time.time >= nextCheck)
            {
                nextCheck = Time.time + 0.4f + Random.value * 0.2f;
                bool on = Sfx.Near(transform.position, Range);
                Sfx.SetNear(engine, on);
                Sfx.SetNear(tracks, on);
            }
            Damageable d = GetComponent<Damageable>();
            bool dead = d != null && d.Dead;
            if (engine != null && engine.enabled)
            {
                // A dead unit is silenced but its sources stay. Pitch rises from 0.85 at rest to
                // 1.1 at full movement.
                engine.volume = dead ? 0f : Mathf.Lerp(idleVol, runVol, move);
                engine.pitch = Mathf.Lerp(0.85f, 1.1f, move);
            }
            if (tracks != null && tracks.enabled)
                tracks.volume = dead ? 0f : Mathf.Min(1f, 0.25f + 0.85f * move);
        }
    }
}
