/*
 * Airship and plane wrecks get a falling carcass where they go down. Each enabled AirshipMarker
 * sits in the static Live list and keeps a smoothed velocity. If one is destroyed without being
 * consumed, it leaves a Ghost record for five seconds. TryPlay takes a crash position. On a
 * batch-mode server it only starts a WreckFall. Elsewhere it takes the nearest suitable marker,
 * moves its art under a new holder and starts AirshipCarcass or PlaneCarcass; if no marker fits,
 * it rebuilds the art from a nearby ghost. AirshipCarcass then runs the airship wreck's fall,
 * effects and landing, and is destroyed 110 seconds after landing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace WWFlyers
{
    // Tags a plane or airship so that a carcass can be played for it where it goes down.
    public class AirshipMarker : MonoBehaviour
    {
        /// <summary>
        /// TryPlay ignores markers whose art is null; when it uses a marker, it moves this
        /// transform under the carcass holder.
        /// </summary>
        public Transform art;
        public PlaneDef def;
        public int skin;
        public Vector3 velocity;     // smoothed, world units per second
        /// <summary>
        /// Set by TryPlay once this marker has fed a carcass. A later TryPlay then skips it, and
        /// OnDestroy leaves no ghost.
        /// </summary>
        public bool consumed;
        /// <summary>
        /// Position at the last Update. OnEnable resets it so the first sample after enabling does
        /// not span the time the marker was disabled.
        /// </summary>
        Vector3 last;

        // Recently destroyed markers, kept for a few seconds so a carcass can still be
        // rebuilt where one has just vanished.
        static readonly List<Ghost> ghosts = new List<Ghost>();
        /// <summary>
        /// Just enough to rebuild a carcass. def and skin go to PlaneFactory.BuildArt, pos and rot
        /// place the holder, vel starts the fall, and at is the Time.time of destruction, used for
        /// the 5-second expiry.
        /// </summary>
        struct Ghost { public PlaneDef def; public int skin; public Vector3 pos, vel; public Quaternion rot; public float at; }

        public static readonly List<AirshipMarker> Live = new List<AirshipMarker>();

        /// <summary>
        /// Without art, TryPlay never uses this marker; without def, OnDestroy records no ghost.
        /// </summary>
        public void Init(Transform artChild, PlaneDef d, int sk) { art = artChild; def = d; skin = sk; }

        void OnEnable() { Live.Add(this); last = transform.position; }
        void OnDisable() { Live.Remove(this); }

        void Update()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            // Exponential smoothing: each frame velocity moves 20% of the way to the raw
            // displacement over dt. From rest, moving 0.5 units in 0.02 s gives a raw 25 u/s, so
            // velocity becomes 5 u/s.
            velocity = Vector3.Lerp(velocity, (transform.position - last) / dt, 0.2f);
            last = transform.position;
        }

        void OnDestroy()
        {
            // No ghost if the art already went to a carcass, if there is no def to rebuild from,
            // or if the scene is no longer loaded, as during scene unload.
            if (consumed || def == null || !gameObject.scene.isLoaded) return;
            ghosts.Add(new Ghost { def = def, skin = skin, pos = transform.position, vel = velocity,
                rot = transform.rotation, at = Time.time });
        }

        /// <summary>
        /// Returns true only when this call created a carcass locally.
        /// </summary>
        public static bool TryPlay(Vector3 pos)
        {
            if (Application.isBatchMode)
            {
                // Headless server: start the wreck fall for the first dead or unowned marker nearby.
                if (CityBuilder.Root == null || Net.NetSession.IsClientMode) return false;
                foreach (AirshipMarker airshipMarker in Live)
                {
                    if (airshipMarker == null || airshipMarker.art == null) continue;
                    var dm = airshipMarker.GetComponent<Damageable>();
                    // Markers with no Damageable count as dead here.
                    if (dm != null && !dm.Dead) continue;
                    bool airship = airshipMarker.def != null && airshipMarker.def.airship;
                    // Squared radii: 144 is 12 units for airships and 25 is 5 units for planes.
                    // The first match in Live order is used, not the nearest.
                    if ((airshipMarker.transform.position - pos).sqrMagnitude >= (airship ? 144f : 25f)) continue;
                    WreckFall.Begin(airshipMarker.transform.position, airshipMarker.velocity,
                        UnitFactory.LocalBounds(airshipMarker.art.gameObject, airshipMarker.transform), airship);
                    break;
                }
                // Batch mode always returns false, even after starting a WreckFall.
                return false;
            }

            // bd starts at the larger squared radius, so it both caps the search and, through d <
            // bd, keeps the nearest match.
            AirshipMarker best = null; float bd = 12f * 12f; bool bestAirshipWreck = false;
            bool cli = Net.NetSession.IsClientMode;
            foreach (AirshipMarker a in Live)
            {
                if (a == null || a.consumed || a.art == null) continue;
                Damageable dm = a.GetComponent<Damageable>();
                if (!cli && dm != null && !dm.Dead) continue;   // not a client: skip live ones
                float d = (a.transform.position - pos).sqrMagnitude;
                bool airshipWreck = a.def != null && a.def.airship;
                // A plane 4 units away gives d = 16, which is under 25, so it qualifies. At 6
                // units (d = 36) only an airship marker would.
                if (d < (airshipWreck ? 12f * 12f : 5f * 5f) && d < bd) { bd = d; best = a; bestAirshipWreck = airshipWreck; }
            }
            if (best != null)
            {
                // Marked before any other step so the marker's OnDestroy does not also leave a
                // ghost of the same wreck.
                best.consumed = true;
                GameObject c = new GameObject("Airship Carcass");
                c.transform.SetPositionAndRotation(best.transform.position, best.transform.rotation);
                // worldPositionStays keeps the art's world pose, and the holder already has the
                // marker's pose, so the model does not jump.
                best.art.SetParent(c.transform, true);
                if (bestAirshipWreck) AirshipCarcass.Begin(c, best.velocity);
                else PlaneCarcass.Begin(c, best.velocity);
                return true;
            }
            // No live marker: rebuild the art of one that was destroyed here moments ago.
            for (int i = ghosts.Count - 1; i >= 0; i--)
            {
                if (Time.time - ghosts[i].at > 5f) { ghosts.RemoveAt(i); continue; }
                // Ghost radii are wider than the live ones: 18 units for airships and 8 for
                // planes, compared as squares (324 and 64).
                float gr = ghosts[i].def != null && ghosts[i].def.airship ? 18f : 8f;
                if ((ghosts[i].pos - pos).sqrMagnitude > gr * gr) continue;
                Ghost gg = ghosts[i]; ghosts.RemoveAt(i);
                GameObject c = new GameObject("Airship Carcass");
                c.transform.SetPositionAndRotation(gg.pos, gg.rot);
                // The original model is gone, so a fresh one is built. It is parented without
                // keeping world pose and zeroed so it sits exactly on the holder.
                GameObject art = PlaneFactory.BuildArt(gg.def, gg.skin);
                art.transform.SetParent(c.transform, false);
                art.transform.localPosition = Vector3.zero;
                art.transform.localRotation = Quaternion.identity;
                if (gg.def != null && gg.def.airship) AirshipCarcass.Begin(c, gg.vel);
                else PlaneCarcass.Begin(c, gg.vel);
                return true;
            }
            return false;
        }
    }

    // Airship wreck: burns and explodes on the way down, then crashes into a crater of its own
    // and burns out.
    public class AirshipCarcass : MonoBehaviour
    {
        /// <summary>
        /// World velocity. Begin sets it and Update integrates it until Land.
        /// </summary>
        Vector3 vel;
        /// <summary>
        /// t is seconds since Begin and drives the flash, cooling, squash and boom schedule.
        /// nextBoom is the t of the next mid-air explosion. yawRate and rollRate are in degrees per
        /// second.
        /// </summary>
        float t, nextBoom; float yawRate, rollRate;
        bool landed;
        readonly List<Renderer> rends = new List<Renderer>();
        readonly List<Material> mats = new List<Material>();
        /// <summary>
        /// orig[i] is the starting colour of mats[i]; the two lists stay parallel for the cooling
        /// lerp in Update.
        /// </summary>
        readonly List<Color> orig = new List<Color>();
        /// <summary>
        /// Local bounds of the wreck. They place fires along its length (z) and set how far off the
        /// ground it counts as landed.
        /// </summary>
        Bounds lb;
        Light flash;
        /// <summary>
        /// Time.time when Land ran; the flash light is removed 3 seconds later.
        /// </summary>
        float landedAt;

        public static void Begin(GameObject holder, Vector3 inheritedVelocity)
        {
            AirshipCarcass c = holder.AddComponent<AirshipCarcass>();
            // Keeps 70% of the marker's velocity plus a small lift. For example, (20, 0, 0)
            // becomes (14, 1.5, 0).
            c.vel = inheritedVelocity * 0.7f + Vector3.up * 1.5f;
            c.Setup();
        }

        void Setup()
        {
            foreach (Renderer r in GetComponentsInChildren<Renderer>())
            {
                rends.Add(r);
                // Reading Renderer.materials gives per-renderer instances, so the cooling tint
                // does not touch shared materials. Only materials with _Color are kept.
                foreach (Material m in r.materials)
                {
                    if (m == null || !m.HasProperty("_Color")) continue;
                    mats.Add(m); orig.Add(m.color);
                }
            }
            lb = UnitFactory.LocalBounds(gameObject, transform);
            yawRate = Random.Range(-9f, 9f);
            rollRate = Random.Range(-14f, 14f);

            FxLibrary fx = FxLibrary.I;
            EscortCatalog burn = EscortCatalog.I;
            Vector3 p = transform.position;
            // All effects and the flash light depend on FxLibrary. Without it the wreck still
            // falls and lands, but with no flash.
            if (fx != null)
            {
                FxLibrary.Spawn(fx.explosionBig, p, 10f, 16f);
                FxLibrary.Spawn(fx.explosionNapalm, p + Vector3.up * 3f, 12f, 11f);
                FxLibrary.Spawn(fx.explosionNuke, p, 12f, 2.4f);
                FxLibrary.PlayPlaneBoom(null, p);
                FxLibrary.PlayPlaneBoom(null, p + Vector3.up * 6f, 0.9f, false);
                for (int k = 0; k < 16; k++)
                {
                    // Directions lean upward (y from -0.1 to 1), speeds are 10 to 30, and the
                    // wreck's own velocity is added.
                    Vector3 kv = new Vector3(Random.Range(-1f, 1f), Random.Range(-0.1f, 1f),
                        Random.Range(-1f, 1f)).normalized * Random.Range(10f, 30f);
                    fx.SpawnDebris(p + Random.insideUnitSphere * 6f, kv + vel,
                        new Vector3(Random.Range(2f, 6f), 0.2f, Random.Range(2f, 7f)),
                        k < 3, true);
                }
                // Fire and smoke along the wreck's length.
                int burnN = 11;
                for (int i = 0; i < burnN; i++)
                {
                    // With 11 fires, i = 0 gives about -0.455 and i = 10 about +0.455. After the
                    // 0.95 factor they span roughly ±43% of the length around the centre.
                    float frac = (i + 0.5f) / burnN - 0.5f;   // tail end (-z) to nose end (+z)
                    Vector3 loc = new Vector3(Random.Range(-1.5f, 1.5f),
                        lb.center.y + lb.size.y * Random.Range(0.05f, 0.4f),
                        lb.center.z + lb.size.z * frac * 0.95f);
                    GameObject fprefab = burn != null && burn.bigFire != null && burn.bigFire.Length > 0
                        ? burn.bigFire[i % burn.bigFire.Length] : fx.fireLoop;
                    Attach(fprefab, loc, Random.Range(5.5f, 9f));
                }
                for (int i = 0; i < 4; i++)
                {
                    Vector3 loc = new Vector3(0f, lb.center.y + lb.size.y * 0.3f,
                        lb.center.z + lb.size.z * (-0.4f + i * 0.28f));
                    if (burn != null && burn.bigSmoke != null) Attach(burn.bigSmoke, loc, Random.Range(7f, 10f));
                    else Attach(fx.smokeTrail, loc, Random.Range(7f, 10f));
                }

                GameObject lo = new GameObject("BlastLight");
                lo.transform.SetParent(transform, false);
                lo.transform.localPosition = lb.center;
                flash = lo.AddComponent<Light>();
                flash.type = LightType.Point;
                flash.color = new Color(1f, 0.6f, 0.2f);
                flash.range = 160f;
                flash.intensity = 7f;
            }
            // The first mid-air explosion comes 0.25 s after Begin.
            nextBoom = 0.25f;
        }

        /// <summary>
        /// A null prefab is skipped. Effects are parented to the carcass so they fall with it, and
        /// Hierarchy scaling makes the particles follow the scale set here.
        /// </summary>
        void Attach(GameObject prefab, Vector3 local, float scale)
        {
            if (prefab == null) return;
            GameObject go = Instantiate(prefab, transform);
            go.transform.localPosition = local;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one * scale;
            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>())
            {
                var main = ps.main; main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
        }

        void Update()
        {
            float dt = Time.deltaTime; t += dt;
            if (flash != null && !landed)   // once down, the crash flash from Land holds until it goes out
            {
                // Starts at 7 and loses 4 per second, reaching 0 at 1.75 s, with up to 0.6 of
                // flicker. After 2.5 s it holds between 1.2 and 2.2.
                flash.intensity = Mathf.Max(0f, 7f - t * 4f) + Random.value * 0.6f;
                if (t > 2.5f) flash.intensity = 1.2f + Random.value;
            }
            // Cooling is complete at 5 s, when colours are at 12% of their start. It keeps running
            // after landing.
            float cool = Mathf.Clamp01(t / 5f);
            for (int i = 0; i < mats.Count; i++)
                if (mats[i] != null) mats[i].color = Color.Lerp(orig[i], orig[i] * 0.12f, cool);

            if (landed)
            {
                if (flash != null && Time.time - landedAt > 3f) { Destroy(flash.gameObject); flash = null; }
                return;
            }

            // Gravity is 7.5 u/s² with a 26 u/s cap on falling speed. Horizontal speed loses about
            // 22% per second.
            vel.y = Mathf.Max(vel.y - 7.5f * dt, -26f);   // thick air: soon terminal, then it falls
            vel.x *= 1f - 0.22f * dt; vel.z *= 1f - 0.22f * dt;
            transform.position += vel * dt;
            // The nose pitches down at 9°/s until the forward vector is 32° below the horizon.
            if (Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f)) * Mathf.Rad2Deg > -32f)
                transform.Rotate(9f * dt, 0f, 0f, Space.Self);
            transform.Rotate(0f, 0f, rollRate * dt, Space.Self);
            transform.Rotate(0f, yawRate * dt, 0f, Space.World);
            Vector3 ls = transform.localScale;
            // Height shrinks from full to 55% over 7 seconds, so the hull sags as it falls.
            ls.y = Mathf.Lerp(1f, 0.55f, Mathf.Clamp01(t / 7f));
            transform.localScale = ls;

            // Explosions come only in the first 9 seconds, 0.3 to 0.75 s apart, and 40% of them
            // are napalm.
            if (FxLibrary.I != null && t < 9f && t >= nextBoom)
            {
                nextBoom = t + Random.Range(0.3f, 0.75f);
                Vector3 bp = transform.TransformPoint(new Vector3(
                    Random.Range(-2f, 2f), lb.center.y + Random.Range(-2f, 3f),
                    lb.center.z + Random.Range(-0.45f, 0.45f) * lb.size.z));
                bool nap = Random.value < 0.4f;
                FxLibrary.Spawn(nap ? FxLibrary.I.explosionNapalm : FxLibrary.I.explosionBig,
                    bp, 8f, nap ? Random.Range(6f, 10f) : Random.Range(5f, 9f));
                FxLibrary.PlayPlaneBoom(null, bp, nap ? 0.9f : 0.6f);
                if (Random.value < 0.5f)
                    FxLibrary.I.SpawnDebris(bp, Random.onUnitSphere * Random.Range(6f, 16f) + vel,
                        new Vector3(Random.Range(1f, 4f), 0.2f, Random.Range(1f, 5f)), false, true);
            }

            Vector3 cp = transform.position;
            float ground = BattleCatalog.TerrainHeight(cp.x, cp.z);
            // Landed when the centre, less 60% of the half-height, reaches the terrain. After the
            // first second a short downward raycast also catches any other collider.
            bool hitGround = cp.y - lb.extents.y * 0.6f <= ground;
            if (!hitGround && t > 1f)
                hitGround = Physics.Raycast(cp, Vector3.down, lb.extents.y * 0.7f, Physics.AllLayers,
                    QueryTriggerInteraction.Ignore);
            // A 22-second limit forces a landing. The landing height is never below 0.
            if (hitGround || t > 22f)
                Land(new Vector3(cp.x, Mathf.Max(ground, 0f), cp.z));
        }

        // Crash: flatten nearby buildings, blow a crater and leave the wreck burning in it.
        void Land(Vector3 at)
        {
            // landed is set first so Update stops moving the wreck and only fades the flash from
            // now on.
            landed = true; landedAt = Time.time;
            FxLibrary fx = FxLibrary.I;
            if (!Net.NetSession.IsClientMode) CityBuilding.CrushAt(at, 34f);   // clients leave the city to the server
            // The wreck rests 35% of its half-height above the ground. It keeps its yaw and gets a
            // small random pitch and roll.
            transform.position = new Vector3(at.x, at.y + lb.extents.y * 0.35f, at.z);
            transform.rotation = Quaternion.Euler(Random.Range(-6f, 6f), transform.eulerAngles.y, Random.Range(-10f, 10f));
            Vector3 ls = transform.localScale; ls.y = 0.4f; transform.localScale = ls;   // belly lies in the dirt
            if (fx != null)
            {
                FxLibrary.Spawn(fx.explosionNuke != null ? fx.explosionNuke : fx.explosionBig, at, 14f, 4.2f);
                FxLibrary.Spawn(fx.explosionNapalm, at + Vector3.up * 2f, 12f, 16f);
                for (int i = 0; i < 7; i++)
                {
                    // Seven blasts spaced evenly on a ring 14 to 30 units out.
                    float a = i / 7f * Mathf.PI * 2f;
                    Vector3 o = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Random.Range(14f, 30f);
                    FxLibrary.Spawn(fx.explosionBig, at + o + Vector3.up * 2f, 9f, Random.Range(7f, 12f));
                }
                FxLibrary.PlayPlaneBoom(null, at);
                FxLibrary.PlayPlaneBoom(null, at + Vector3.up * 4f);
                FxLibrary.PlayPlaneBoom(null, at, 0.8f);
                Crater.Make(at, 46f);
                for (int i = 0; i < 12; i++)
                {
                    Vector3 kv = new Vector3(Random.Range(-1f, 1f), Random.Range(0.3f, 1f),
                        Random.Range(-1f, 1f)).normalized * Random.Range(12f, 34f);
                    fx.SpawnDebris(at + Vector3.up * 3f, kv,
                        new Vector3(Random.Range(1f, 4f), 0.3f, Random.Range(1f, 5f)), i < 2, true);
                }
                Attach(fx.fireLoop, new Vector3(0f, lb.center.y, lb.center.z), 9f);   // airframe alight in the crater
            }
            if (flash != null) flash.intensity = 9f;
            // Destruction after 110 s triggers OnDestroy, which releases the tinted materials.
            Destroy(gameObject, 110f);
        }

        void OnDestroy() { foreach (Material m in mats) Destroy(m); }   // the copies Setup took to cool
    }
}
