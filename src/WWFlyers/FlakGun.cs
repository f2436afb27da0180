using UnityEngine;
using UnityEngine.SceneManagement;
namespace WWFlyers {
/// <summary>Static flak gun in the city: a crew-served piece that swivels toward enemy planes, leads them and fires
/// timed shells that burst near the aim point. Damageable, and carries an Owner so burst kills are credited to it.</summary>
public class FlakGun : MonoBehaviour {
  public CityBuilder.GunSite site;
  public float range = 800f, interval = 3.4f, burstRadius = 24f, burstDamage = 40f;
  public float shellSpeed = 430f;
  public const byte BurstKind = 106;   // NetEvents.Boom kind: shell burst

  // Ground-crew defence: the crew fights off infantry that come within this range of it.
  public const float DefendRange = 95f, RifleDamage = 4f;

  /// <summary>
  /// Holds only enabled guns: each adds itself on enable and removes itself on disable.
  /// </summary>
  public static readonly System.Collections.Generic.List<FlakGun> All = new System.Collections.Generic.List<FlakGun>();
  private void OnEnable() => All.Add(this);
  private void OnDisable() => All.Remove(this);
  public static event System.Action<CityBuilder.GunSite> Lost;
  private Damageable dmg, target;
  private Owner owner;
  private BarrelTilt tilt;
  private float nextShot;
  private float nextScan;

  // The gun is manned by a crew soldier who walks to the post and can be shot; without him the gun stays silent
  // until a replacement crew is made (after a delay) and has walked back to the post.
  private GameObject crew;          // the soldier, or null
  private Vector3 localPost;        // the post (in the gun's local space so it swings with it)
  private bool crewAtPost;
  private bool replacing;
  private float replaceAt;
  private System.Func<GameObject> crewFactory;
  private bool deploying; private Vector3 postPos;   // a deploying gun drives from its drop point to this position

  // - infantry engagement -
  private Damageable foe;
  private float nextFoeScan, nextRifle;
  private SoldierAnim crewAnim;       // the crew's animator - looked up once per crew
  private GameObject animOf;          // the crew the ref belongs to (fresh after a respawn)
  public static int RifleShots;                    // crew rifle shots fired

  /// <summary>
  /// True only while the crew is alive and has reached the post. Otherwise this moves the crew one
  /// step toward the post this frame, or runs the replacement timer, and returns false.
  /// </summary>
  private bool Manned() {
    Damageable cd = crew != null ? crew.GetComponent<Damageable>() : null;
    if (cd != null && !cd.Dead) {
      if (crewAtPost) return true;
      Vector3 post = transform.TransformPoint(localPost);
      Vector3 cp = crew.transform.position;   // the crewman walks to the post
      Vector3 dist = post - cp; dist.y = 0f;
      // Arrival is judged on horizontal distance under 1 m. The flag latches, so the crewman is
      // not moved again until he dies.
      if (dist.magnitude < 1f) { crewAtPost = true; return true; }
      Vector3 walk = dist.normalized;
      if (CityGrid.Steer(cp, post, out var walkVel, false) && walkVel != Vector3.zero) walk = walkVel;  // route round obstacles
      cp += walk * 9f * Time.deltaTime;
      CityGrid.PushOut(ref cp, 0.9f, walk, 9f * Time.deltaTime);
      // Snapped to the terrain after the push-out so the crewman stays on the ground.
      cp.y = BattleCatalog.TerrainHeight(cp.x, cp.z);
      crew.transform.rotation = Quaternion.LookRotation(walk);
      crew.transform.position = cp;
      return false;
    }
    // A dead or destroyed crewman clears the latch, so any replacement has to walk to the post
    // again.
    crew = null; crewAtPost = false;
    // a gun without its crew stays silent; after the respawn delay a new soldier is made and walks to the post
    if (!replacing) { replacing = true; replaceAt = Time.time + 8f; }
    else if (Time.time >= replaceAt && crewFactory != null) { crew = crewFactory(); replacing = false; }
    return false;
  }

  private void Awake() {
    dmg = GetComponent<Damageable>();
    owner = GetComponent<Owner>();
    tilt = GetComponent<BarrelTilt>();
    // The first shot lands anywhere from 0.5 s to one interval out, so guns spawned together don't
    // fire in unison.
    nextShot = Time.time + Random.Range(0.5f, interval);   // stagger the first shot of each gun
  }
  private void Update() {
    if (dmg == null || dmg.Dead || MatchManager.RoundOver) return;
    // Deploy runs before Manned because Deploy places the crew itself. Manned would otherwise walk
    // the crew toward the post at the same time.
    if (deploying) { Deploy(); return; }
    if (!Manned()) { target = null; return; }         // no crew -> no fire-control
    if (Defend()) { target = null; return; }          // infantry up close: the crew fights them instead
    // The target is rescanned only every 0.4 s and held between scans.
    if (Time.time >= nextScan) {
      nextScan = Time.time + 0.4f;
      target = Damageable.Nearest(Team.Central, transform.position, range, Damageable.Mask(TargetKind.Plane));
      // NIGHT: when the nearest plane isn't searchlit, the crew picks the nearest lit plane in range instead.
      if (Night.On && !Searchlights.Lit(target)) {
        float best = range * range;
        foreach (var plane in Damageable.All) {
          if (plane == null || plane.Dead || plane.kind != TargetKind.Plane || plane.team != Team.Allies) continue;
          float d = (plane.transform.position - transform.position).sqrMagnitude;
          if (d < best && Searchlights.Lit(plane)) { best = d; target = plane; }
        }
      }
    }
    if (target == null || target.Dead) return;
    // Traverse is rate-limited: the piece swings toward the target at a bounded rate; the barrel pitch follows.
    Vector3 muzzle = transform.position + Vector3.up * 3f;
    Vector3 to = target.transform.position - muzzle;
    Vector3 flat = to; flat.y = 0f;
    // Traverse is skipped when the target is almost straight overhead, since LookRotation of a
    // near-zero vector has no defined heading.
    if (flat.sqrMagnitude > 1f) transform.rotation = Quaternion.RotateTowards(transform.rotation,
      Quaternion.LookRotation(flat), 140f * Time.deltaTime);   // ~140 deg/s turntable slew
    // Elevation is clamped to 8-85 degrees. A plane 300 m up and 300 m out gives 45.
    if (tilt != null) tilt.pitch = Mathf.Clamp(Mathf.Atan2(to.y, flat.magnitude) * Mathf.Rad2Deg, 8f, 85f);
    if (Time.time < nextShot) return;
    // The gap between shots is 0.8-1.25 times the interval. With interval 3.4 that is 2.72-4.25 s.
    nextShot = Time.time + interval * Random.Range(0.8f, 1.25f);
    Fire(muzzle, target);
  }

  // The crew turns on an enemy soldier near the gun who is in line of sight and fires one rifle shot per cadence.
  private bool Defend() {
    // Update only reaches this once Manned is true, so the crew is alive and at the post.
    if (crew == null) return false;
    // look the crew's animator up once per crewman
    if (animOf != crew) { animOf = crew; crewAnim = crew.GetComponent<SoldierAnim>(); }
    if (Time.time >= nextFoeScan) {
      nextFoeScan = Time.time + 0.5f;
      foe = Damageable.Nearest(Team.Central, crew.transform.position, DefendRange, Damageable.Mask(TargetKind.Soldier));
      // Line of sight runs from chest height (3.3 m) to the foe's body (2.6 m). A blocked foe is
      // dropped until the next scan 0.5 s later.
      if (foe != null && CityGrid.Blocked(crew.transform.position + Vector3.up * 3.3f, foe.transform.position + Vector3.up * 2.6f)) foe = null;
    }
    // Checked every frame because the foe can die or turn immune between scans.
    bool engaging = foe != null && !foe.Dead && !foe.Immune;
    if (crewAnim != null) crewAnim.SetEngaged(engaging);

    // Returning false hands the gun back to anti-air fire-control this same frame.
    if (!engaging) { foe = null; return false; }

    Vector3 tp = foe.transform.position;
    Vector3 flat = tp - crew.transform.position; flat.y = 0f;
    if (flat.sqrMagnitude > 0.01f) crew.transform.rotation = Quaternion.RotateTowards(crew.transform.rotation, Quaternion.LookRotation(flat), 360f * Time.deltaTime);   // turn to face, fast
    if (Time.time < nextRifle) return true;
    // Rifle cadence is 0.8-1.3 s per shot.
    nextRifle = Time.time + UnityEngine.Random.Range(0.8f, 1.3f);
    if (crewAnim != null) crewAnim.OnShoot();

    Vector3 muzzle = crew.transform.position + Vector3.up * 3.3f + crew.transform.forward * 0.8f;
    Collider tc = foe.GetComponent<Collider>();
    // Aims at the collider's centre, or 2.6 m above the feet when the foe has no collider.
    Vector3 aim = (tc != null ? tc.bounds.center : tp + Vector3.up * 2.6f) - muzzle;
    // Adds up to ±3 degrees of random pitch and yaw spread.
    Quaternion dir = Quaternion.LookRotation(aim) * Quaternion.Euler(Random.Range(-3f, 3f), Random.Range(-3f, 3f), 0f);
    Tracer.Fire(muzzle, dir, crew.GetComponent<Owner>(), 260f, RifleDamage, Vector3.zero, 1.2f, 0.1f, true);
    RifleShots++;
    return true;
  }

  // deploying guns drive from the drop point to their position, then the crew takes up the post
  private void Deploy() {
    Vector3 p = transform.position;
    Vector3 to = postPos - p; to.y = 0f;
    // Deployment ends within 1.5 m of postPos on horizontal distance. The gun stays where it
    // stopped and is not snapped onto postPos.
    if (to.magnitude < 1.5f) {
      deploying = false;
      if (crew != null) {   // the crew is set down at its post beside the gun
        // localPost was taken from the gun's pose at the drop point, so the post is rebuilt from
        // the gun's current pose to stay beside it.
        Vector3 post = transform.TransformPoint(localPost); post.y = BattleCatalog.TerrainHeight(post.x, post.z);
        crew.transform.position = post; crewAtPost = true;
      }
      return;
    }
    Vector3 d = to.normalized;
    if (CityGrid.Steer(p, postPos, out var v, true) && v != Vector3.zero) d = v;   // route round obstacles
    // The gun drives at 5 m/s, so the 170 m run takes about 34 s before detours.
    p += d * 5f * Time.deltaTime;
    p.y = BattleCatalog.TerrainHeight(p.x, p.z);
    transform.position = p;
    transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(d), 120f * Time.deltaTime);
    if (crew != null) {   // the crew follows behind the gun while it drives in
      Vector3 back = transform.forward; back.y = 0f;
      // The crew is kept 7 m behind the gun, facing the way it drives.
      Vector3 cp = p - back.normalized * 7f; cp.y = BattleCatalog.TerrainHeight(cp.x, cp.z);
      crew.transform.position = cp;
      crew.transform.rotation = Quaternion.LookRotation(back.normalized);
    }
  }

  // fire-control: lead a plane by its velocity over the shell's time of flight, then scatter the aim point -
  // more at long range; at night less on a searchlit plane and more on a dark one.
  private void Fire(Vector3 from, Damageable t) {
    PlaneController pc = t.GetComponent<PlaneController>();
    Vector3 vel = pc != null ? pc.Velocity : Vector3.zero;
    // Time of flight to the target's current position. For example, 800 m / 430 m/s is about 1.86
    // s.
    float tof = Vector3.Distance(from, t.transform.position) / shellSpeed;
    Vector3 aim = t.transform.position + vel * tof;
    float scatter = !Night.On ? 1f : Searchlights.Lit(t) ? 0.5f : 1.6f;
    // The scatter radius grows from 14 m at zero flight time to 30 m at 2.2 s and beyond. At 1.86
    // s it is about 27.5 m. At night that is halved on a lit plane and multiplied by 1.6 on a dark
    // one.
    aim += UnityEngine.Random.insideUnitSphere * Mathf.Lerp(14f, 30f, Mathf.Clamp01(tof / 2.2f)) * scatter;
    Vector3 dir = (aim - from).normalized;
    // Recomputed to the scattered aim point so the burst happens when the visible shell gets
    // there.
    float flight = Vector3.Distance(from, aim) / shellSpeed;

    // At night the tracer lives exactly the flight time, so it ends at the burst. By day it lives
    // a fixed 1.4 s.
    Tracer.FireVisual(from, dir, shellSpeed, 0.3f, default, Night.On ? flight : 1.4f);
    WWFlyers.Net.NetEvents.Shot(from, dir * shellSpeed, 0.3f, 0);   // replicate the round to the other peers
    if (Night.On) StartCoroutine(TracerString(from, dir));
    FxLibrary.MuzzleBlast(from, dir, 0.7f);

    // Damage comes only from this burst; the tracer itself deals none.
    StartCoroutine(BurstAfter(flight, aim));
  }

  // At night a few extra slower tracer rounds follow the aimed one along nearly the same line. Visual-only.
  private System.Collections.IEnumerator TracerString(Vector3 from, Vector3 dir) {
    for (int k = 0; k < 4; k++) {
      yield return new WaitForSeconds(0.14f);
      // The remaining tracers stop once the round ends or the gun dies.
      if (MatchManager.RoundOver || dmg == null || dmg.Dead) yield break;
      Vector3 shotDir = (dir + Random.insideUnitSphere * 0.05f).normalized;   // barely spread
      Tracer.FireVisual(from, shotDir, 380f, 0.3f, default, 2.4f);
      WWFlyers.Net.NetEvents.Shot(from, shotDir * 380f, 0.3f, 0);
    }
  }

  private System.Collections.IEnumerator BurstAfter(float delay, Vector3 at) {
    yield return new WaitForSeconds(delay);
    // A burst still pending when the round ends does nothing, and no damage is dealt.
    if (MatchManager.RoundOver) yield break;
    WWFlyers.Net.NetEvents.Boom(at, BurstKind, false, 0);
    BurstVisual(at);
    // damage falls off with distance to 30% at the edge of the burst radius
    foreach (var b in new System.Collections.Generic.List<Damageable>(Damageable.All)) {
      // Only planes are hit, and only those not on Team.Central, so the gun's own side is spared.
      if (b == null || b.Dead || b.kind != TargetKind.Plane || b.team == Team.Central) continue;
      float dist = Vector3.Distance(b.transform.position, at);
      if (dist > burstRadius) continue;
      // With 40 damage and a 24 m radius: 40 at the centre, 26 at 12 m, 12 at the edge.
      b.Hit(burstDamage * (1f - 0.7f * dist / burstRadius), owner, "FLAK");
    }
  }

  // shell-burst flash, smoke, sparks and sound.
  public static void BurstVisual(Vector3 at) {
    var f = FxLibrary.I;
    if (f == null) return;
    if (!Application.isBatchMode) WWFlyers.BurstFlash.At(at);
    FxLibrary.Spawn(f.explosionSmall, at, 1.4f, 1.6f);   // the dark smoke puff
    FxLibrary.Spawn(f.muzzleFlash != null ? f.muzzleFlash : f.hitSpark, at, 0.8f, 14f);
    if (!Application.isBatchMode) SmokeBall(at, f);
    FxLibrary.PlayFlakBoom(null, at, 0.9f, true);
  }

  // A one-shot puff of dark smoke particles, each with a random size, rotation, grey tone and life.
  private static Material popMat;
  private static void SmokeBall(Vector3 at, FxLibrary f) {
    // The material is taken once from the smoke trail prefab and cached. If it is missing, no
    // smoke ball is made and the lookup is tried again on the next call.
    if (popMat == null) {
      var trail = f.smokeTrail != null ? f.smokeTrail.GetComponentInChildren<ParticleSystemRenderer>(true) : null;
      if (trail == null || trail.sharedMaterial == null) return;
      popMat = trail.sharedMaterial;   // reuse the smoke trail's material
    }
    var go = new GameObject("FlakPop"); go.transform.position = at;
    var ps = go.AddComponent<ParticleSystem>();
    // A freshly added ParticleSystem plays by default, and main.duration cannot be set while it
    // plays, so it is stopped before being configured.
    ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    go.GetComponent<ParticleSystemRenderer>().sharedMaterial = popMat;
    var main = ps.main;
    main.duration = 0.5f; main.loop = false; main.playOnAwake = false;
    // each puff a random life (6-10s)
    main.startLifetime = new ParticleSystem.MinMaxCurve(6f, 10f);
    main.startSpeed = new ParticleSystem.MinMaxCurve(1.5f, 6f);
    main.startSize = new ParticleSystem.MinMaxCurve(5f, 11f);
    main.startRotation = new ParticleSystem.MinMaxCurve(0f, 6.28f);
    // each puff a different dark grey tone
    main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.05f, 0.05f, 0.05f, 0.95f), new Color(0.28f, 0.27f, 0.26f, 0.85f));
    // A slight negative gravity makes the smoke drift upward.
    main.gravityModifier = -0.02f;
    main.maxParticles = 60;
    main.simulationSpace = ParticleSystemSimulationSpace.World;
    var em = ps.emission; em.rateOverTime = 0f; em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)26) });   // one burst of 26 particles
    var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 2.2f;
    // The velocity limit brakes the initial 1.5-6 m/s outward speed toward 0.6 m/s, so the puff
    // stays compact.
    var lv = ps.limitVelocityOverLifetime; lv.enabled = true; lv.dampen = 0.35f; lv.limit = 0.6f;
    var sz = ps.sizeOverLifetime; sz.enabled = true;
    sz.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, 0.45f), new Keyframe(0.12f, 1f), new Keyframe(1f, 1.5f)));   // swells outward fast
    var co = ps.colorOverLifetime; co.enabled = true;
    var gr = new Gradient();
    gr.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
      new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.06f), new GradientAlphaKey(0.7f, 0.55f), new GradientAlphaKey(0f, 1f) });   // pops in fast, thick mid-life, fades gradually
    co.color = gr;
    var ro = ps.rotationOverLifetime; ro.enabled = true; ro.z = new ParticleSystem.MinMaxCurve(-0.4f, 0.4f);   // slow roil rotation
    // 12 s is longer than the 10 s maximum particle life.
    ps.Play(); Object.Destroy(go, 12f);   // outlive the longest particle life
  }

  // ---------- spawning a gun ----------
  // a gun crew soldier: made at the given spot, then walks to the post on its own
  private static GameObject MakeCrew(Vector3 pos, Quaternion rot) {
    var bc = BattleCatalog.I;
    pos.y = BattleCatalog.TerrainHeight(pos.x, pos.z);
    var soldier = UnitFactory.Make(bc.centralSoldier, bc.CentralLabel + " Gunner", bc.unitScale, bc.soldierYaw, pos, rot, Team.Central, false);
    soldier.AddComponent<SoldierAnim>().rifle = bc.rifle;
    var d = soldier.AddComponent<Damageable>();
    WWFlyers.Net.NetEntities.Assign(d);
    // The crewman counts as a soldier target with 14 health.
    d.team = Team.Central; d.kind = TargetKind.Soldier; d.maxHealth = 14f; d.scoreValue = 10; d.destroyDelay = 0f;
    var own = soldier.AddComponent<Owner>();
    own.team = Team.Central; own.playerName = soldier.name;
    return soldier;
  }

  // one crew-served gun at its site, damageable, with its crew at a post beside it. A deploying gun is dropped
  // 170 m out and drives to its site with the crew behind it. When the gun is killed its crew dies with it.
  public static GameObject Spawn(CityBuilder.GunSite site, string name, bool deploy) {
    var bc = BattleCatalog.I;
    if (bc == null || bc.artillery == null) return null;
    Vector3 pos = site.pos;
    pos.y = BattleCatalog.TerrainHeight(pos.x, pos.z);
    // A deploying gun is dropped 170 m along +z from its site. A yaw of 180 faces it back along -z
    // toward the site.
    Vector3 at = deploy ? pos + Vector3.forward * 170f : pos;
    at.y = BattleCatalog.TerrainHeight(at.x, at.z);
    Quaternion rot = Quaternion.Euler(0f, deploy ? 180f : site.yaw, 0f);
    var v = UnitFactory.Make(bc.artillery, name, bc.artilleryScale, bc.artilleryYaw, at, rot, Team.Central, true);
    v.AddComponent<BarrelTilt>().smooth = true;
    var d = v.AddComponent<Damageable>();
    WWFlyers.Net.NetEntities.Assign(d);
    d.team = Team.Central; d.kind = TargetKind.Gun; d.maxHealth = 110f; d.scoreValue = 120; d.displayName = "Flak gun"; d.destroyDelay = 0f;
    DamageSmoke.AddTo(v, TargetKind.Gun);
    var own = v.AddComponent<Owner>(); own.team = Team.Central; own.playerName = "Flak";
    own.rec = new PilotRecord { name = "Flak", team = Team.Central };
    var flak = v.AddComponent<FlakGun>(); flak.site = site;
    flak.postPos = pos;   // where the gun ends up
    var col = v.GetComponent<BoxCollider>();   // the post sits just off the side of the gun - derived from the collider size so it works at any scale
    // Half the collider width, or 5 m without a BoxCollider.
    float sideProbe = col != null ? col.size.x * 0.5f : 5f;
    // The post is 2.5 m past the gun's right side and 1.5 m behind its centre. For a collider 4 m
    // wide, that is 4.5 m to the right.
    Vector3 post = v.transform.position + v.transform.right * (sideProbe + 2.5f) - v.transform.forward * 1.5f;
    flak.crew = MakeCrew(post, v.transform.rotation);
    // Stored in the gun's local space so the post follows the gun as it drives and turns.
    flak.localPost = v.transform.InverseTransformPoint(post);
    flak.crewAtPost = !deploy;   // a deploying gun's crew follows it in; a placed gun's crew starts at the post
    flak.deploying = deploy;
    // Replacements always start 170 m along +z from the final position and walk in, whether or not
    // the gun deployed.
    flak.crewFactory = () => MakeCrew(flak.postPos + Vector3.forward * 170f, Quaternion.Euler(0f, 180f, 0f));   // fresh crews walk in from 170 m out
    // The gun's death kills a living crewman with 9999 damage and no attacker, then raises Lost
    // for the site.
    d.Killed += (killed, by) => { var c = flak.crew != null ? flak.crew.GetComponent<Damageable>() : null; if (c != null && !c.Dead) c.Hit(9999f, null); Lost?.Invoke(site); };
    return v;
  }
}
}
