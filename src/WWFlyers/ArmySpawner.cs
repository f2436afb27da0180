using UnityEngine;
using System.Collections.Generic;

namespace WWFlyers {

// Spawns both armies on the battlefield and keeps them topped up.
public class ArmySpawner : MonoBehaviour {
    public int maxSoldiers = 50;           // spawn target per side; deaths respawn
    public int maxTanks = 3;               // per side, alive at once; dead ones respawn
    public int artilleryPerSide = 3;

    public float soldierEvery = 1.6f;      // seconds between soldier spawns
    public float tankEvery = 35f;          // how often a replacement tank appears
    public float transportEvery = 8f;      // seconds between spawn attempts
    public int maxTransportsPerSide = 5;   // alive at once; dead ones get replaced

    float nextSoldier;
    float nextTank;
    float nextTransport;

    readonly List<Pending> pending = new List<Pending>();
    /// <summary>
    /// -1 means no road has been chosen yet. The counter is shared by both teams.
    /// </summary>
    int nextRoad = -1;                     // round-robin over the three roads
    bool trafficMode;
    public bool autoStart;
    void Start() { if (autoStart) Begin(false); }

    struct Pending { public float at; public Team team; public int slot; public bool gun; }
    bool running;

    // Tear everything back down to a clean snapshot — used by the trainer.
    public void Stop() {
        running = false; trafficMode = false; pending.Clear();
        foreach (Damageable d in new List<Damageable>(Damageable.All))
            if (d != null && d.kind != TargetKind.Structure)
                Destroy(d.gameObject);
    }

    const float GunRespawnDelay = 25f;   // seconds a dead gun stays in the back
    const float BackOfField = 260f;      // respawn depth, behind the trench

    // Push a spawn sideways off the roads so it does not land on a cave mouth.
    const float CaveClear = 40f;
    /// <summary>
    /// Roads are sampled at the cave-mouth z, not at the spawn's own z. Example: a road at 0 and x
    /// = 10 gives 40.
    /// </summary>
    float ClearOfCaves(Team t, float x) {
        if (trafficMode) return x;           // no caves in training
        float z = RoadScenery.MouthZ(t, false);
        for (int pass = 0; pass < 2; pass++)           // sweeping may cross a cave
            for (int i = 0; i < BattleRoad.Count; i++) {
                float road = BattleRoad.X(i, z);
                float d = x - road;
                // x is always pushed out on its own side of the road, to exactly CaveClear from
                // it.
                if (Mathf.Abs(d) < CaveClear)
                    x = road + (d >= 0 ? CaveClear : -CaveClear);
            }
        return x;
    }

    public void Begin(bool traffic = false) {
        trafficMode = traffic;
        CoverRaiser.Ensure();
        // Scenery is rebuilt before any unit is placed, and old units are cleared after.
        RoadScenery.Rebuild(traffic);
        // Clear every unit left over from before.
        foreach (Damageable d in new List<Damageable>(Damageable.All))
            if (d != null && d.kind != TargetKind.Structure)
                Destroy(d.gameObject);
        // Only 25 soldiers and one tank per side start here. Update tops them up to the caps.
        running = true;
        pending.Clear();
        // Only transports get a fresh delay. The soldier and tank timers carry over, so if they
        // are already past, both fire on the first Update.
        nextTransport = Time.time + 8f;
        BattleStats.Reset();
        foreach (Team t in new[] { Team.Allies, Team.Central }) {
            for (int i = 0; i < 25; i++) SpawnSoldier(t);
            SpawnTank(t);
            for (int i = 0; i < artilleryPerSide; i++) SpawnArtillery(t, i);
        }
    }

    void Update() {
        if (!running) return;
        // Guns due back come in from the back of the field; held while the round is over.
        for (int i = pending.Count - 1; i >= 0; i--)
            if (Time.time >= pending[i].at && !MatchManager.RoundOver) {
                Pending p = pending[i]; pending.RemoveAt(i);
                SpawnArtillery(p.team, p.slot, true);
            }

        // Armoured transports drive in over the roads, and get shot up.
        if (Time.time >= nextTransport) {
            // Training uses a fixed 7 s and a cap of 4 per side.
            nextTransport = Time.time + (trafficMode ? 7f : transportEvery);
            BattleCatalog cat = BattleCatalog.I;
            if (cat != null && cat.HasTransports)
                foreach (Team t in new[] { Team.Allies, Team.Central })
                    if (TransportCount(t) < (trafficMode ? 4 : maxTransportsPerSide))
                        SpawnTransport(t, trafficMode);
        }

        if (Time.time >= nextSoldier) {
            nextSoldier = Time.time + soldierEvery;
            foreach (Team t in new[] { Team.Allies, Team.Central })
                if (Alive(t, TargetKind.Soldier) < maxSoldiers)
                    SpawnSoldier(t);
        }
        if (Time.time >= nextTank) {
            nextTank = Time.time + tankEvery;
            foreach (Team t in new[] { Team.Allies, Team.Central })
                if (Alive(t, TargetKind.Tank) < maxTanks)
                    SpawnTank(t, true);
        }
    }

    static int Alive(Team t, TargetKind k) {
        int n = 0;
        foreach (Damageable d in Damageable.All)
            if (!d.Dead && d.team == t && d.kind == k && !(k == TargetKind.Tank && d.GetComponent<TransportMark>() != null)) n++;
        return n;
    }
    static int TransportCount(Team t) {
        int n = 0;
        foreach (Damageable d in Damageable.All)
            if (!d.Dead && d.team == t && d.GetComponent<TransportMark>() != null) n++;
        return n;
    }

    void SpawnTransport(Team t, bool traffic = false) {
        BattleCatalog cat = BattleCatalog.I;
        float side = t == Team.Allies ? 1f : -1f;
        float streetZ = RoadScenery.InsideZ(t, traffic);
        // Random first road, then rotate.
        if (nextRoad < 0) nextRoad = Random.Range(0, BattleRoad.Count);
        // The counter advances before use, so the first road is one past the random start.
        int road = nextRoad = (nextRoad + 1) % BattleRoad.Count;
        float x = BattleRoad.X(road, streetZ);
        GameObject go = TransportFactory.Build(t,
                WWFlyers.Net.NetEntities.NextId, new Vector3(x, BattleCatalog.TerrainHeight(x, streetZ), streetZ),
                Quaternion.LookRotation(new Vector3(0, 0, side)));
        if (go == null) return;
        // 170 health and 60 score, and the wreck stays 20 s.
        Setup(go, t, TargetKind.Tank, 170, 60, 20f);
        go.AddComponent<TransportBot>().Init(t, this, traffic, road);
    }

    // A downed plane's crew comes down under canopy, one after another.
    public System.Collections.IEnumerator BailOut(Team t, Vector3 at, Vector3 planeVel, int count, string label) {
        BattleCatalog bc = BattleCatalog.I;
        for (int i = 0; i < count; i++) {
            yield return new WaitForSeconds(Random.Range(0.3f, 1.2f));
            if (MatchManager.RoundOver || bc == null) yield break;
            int type = SoldierClasses.BotTypeFor(WWFlyers.Net.NetEntities.NextId);
            GameObject soldier = SoldierClasses.MakeBot(t, type, label,
                    at + Random.insideUnitSphere * 3f,
                    Quaternion.Euler(0, Random.Range(0f, 360f), 0));
            soldier.AddComponent<SoldierAnim>().rifle = bc.rifle;
            Setup(soldier, t, TargetKind.Soldier, 14, 10, 0f);
            // The drift is horizontal only, up to 4 units/s.
            Vector3 drift = Random.onUnitSphere * 4f; drift.y = 0;
            soldier.AddComponent<Paratrooper>().Begin(t, planeVel * 0.5f + drift);
        }
    }

    // A soldier put down on land near a point — no chute, placed on the ground.
    public void DeploySoldier(Team t, Vector3 at) {
        // With the default 50 this allows 86 on foot per side, counting every living soldier of
        // the team.
        if (Alive(t, TargetKind.Soldier) >= maxSoldiers + 36) return;  // hold under the scene cap
        BattleCatalog bc = BattleCatalog.I;
        at += new Vector3(Random.Range(-5f, 5f), 0, Random.Range(-5f, 5f));
        // Snapped to the terrain after the sideways jitter.
        at.y = BattleCatalog.TerrainHeight(at.x, at.z);
        int type = SoldierClasses.BotTypeFor(WWFlyers.Net.NetEntities.NextId);
        GameObject soldier = SoldierClasses.MakeBot(t, type, (t == Team.Allies ? bc.AlliesLabel : bc.CentralLabel) + " Soldier", at, Facing(t));
        soldier.AddComponent<SoldierAnim>().rifle = bc.rifle;
        SoldierBot b = Setup(soldier, t, TargetKind.Soldier, 14f, 10, 0f)
            .AddComponent<SoldierBot>();
        b.team = t; b.ApplyType(type);
    }

    /// <summary>
    /// Allies face +z and Central faces -z.
    /// </summary>
    static Quaternion Facing(Team t) =>
        Quaternion.LookRotation(t == Team.Allies ? Vector3.forward : Vector3.back);

    void SpawnSoldier(Team t) {
        BattleCatalog bc = BattleCatalog.I;
        float x = Random.Range(-bc.fieldHalfWidth, bc.fieldHalfWidth);
        // Example for Allies: from 4 behind the trench to 8 ahead of it, mirrored for Central.
        float z = bc.TrenchZ(t) + (t == Team.Allies ? 1 : -1) * Random.Range(-4f, 8f);
        Vector3 at = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);
        int type = SoldierClasses.BotTypeFor(WWFlyers.Net.NetEntities.NextId);
        GameObject soldier = SoldierClasses.MakeBot(t, type, (t == Team.Allies ? bc.AlliesLabel : bc.CentralLabel) + " Soldier", at, Facing(t));
        soldier.AddComponent<SoldierAnim>().rifle = bc.rifle;
        SoldierBot b = Setup(soldier, t, TargetKind.Soldier, 14f, 10, 0f)
            .AddComponent<SoldierBot>();
        b.team = t; b.ApplyType(type);
    }

    void SpawnTank(Team t, bool fromBack = false) {
        BattleCatalog bc = BattleCatalog.I;
        float x = Random.Range(-bc.fieldHalfWidth * 0.7f, bc.fieldHalfWidth * 0.7f);
        // Opening tanks start 25 behind the trench, and replacements start 260 back.
        float z = bc.TrenchZ(t) + (t == Team.Allies ? -1 : 1) * (fromBack ? BackOfField : 25f);
        Vector3 at = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);
        GameObject tank = UnitFactory.Make(t == Team.Allies ? bc.AlliesTankFor(WWFlyers.Net.NetEntities.NextId) : bc.CentralTankFor(WWFlyers.Net.NetEntities.NextId),
                (t == Team.Allies ? bc.AlliesLabel : bc.CentralLabel) + " Tank",
                bc.tankHullScale, bc.tankYaw, at, Facing(t), t,
                wreckable: true);
        Setup(tank, t, TargetKind.Tank, 320, 150, 25f).AddComponent<TankBot>().team = t;
    }

    // Each gun is dug in behind the line with a gunner beside it.
    void SpawnArtillery(Team t, int i, bool fromBack = false) {
        BattleCatalog bc = BattleCatalog.I;
        float side = t == Team.Allies ? -1 : 1;
        // Slots are centred on 0 and 140 apart: with 3 guns, -140, 0 and 140 before cave
        // clearance.
        float x = ClearOfCaves(t, (i - (artilleryPerSide - 1) * 0.5f) * 140f);
        float dug = bc.TrenchZ(t) + side * 90f;                 // dug in behind the line
        float z = fromBack ? bc.TrenchZ(t) + side * BackOfField : dug;
        Vector3 at = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);
        GameObject gun = UnitFactory.Make(bc.artillery, "Artillery", bc.artilleryScale, bc.artilleryYaw,
                at, Facing(t), t, wreckable: true);
        gun.AddComponent<BarrelTilt>().smooth = true;
        Setup(gun, t, TargetKind.Gun, 90f, 120, 0f);
        ArtilleryBot bot = gun.AddComponent<ArtilleryBot>();
        bot.team = t;
        GameObject crew = SpawnCrew(t, gun);
        bot.SetCrew(crew);
        // Replacement gunners walk in from the back of the field at the gun's x.
        bot.crewFactory = () => SpawnCrew(t, gun,
            new Vector3(x, 0, bc.TrenchZ(t) + side * BackOfField));
        // A respawned gun starts at the back and deploys forward to the dug-in line.
        if (fromBack) bot.BeginDeploy(dug, crew);               // roll in, then set up

        // A dead gun comes back from the back of the field after a wait.
        gun.GetComponent<Damageable>().Killed += (v, a) => {
            if (running)
                pending.Add(new Pending { at = Time.time + GunRespawnDelay,
                                          team = t, slot = i });
        };
    }

    // A gunner beside the gun, or at the given spot.
    GameObject SpawnCrew(Team t, GameObject gun, Vector3? at = null) {
        BattleCatalog bc = BattleCatalog.I;
        BoxCollider bx = gun.GetComponent<BoxCollider>();
        // Half the collider width plus 2.5, or 7.5 when the gun has no box.
        float r = (bx != null ? bx.size.x * 0.5f : 5f) + 2.5f;
        Vector3 pos = gun.transform.position + gun.transform.right * r
                                             - gun.transform.forward * 1.5f;
        if (at.HasValue) pos = at.Value;
        pos.y = BattleCatalog.TerrainHeight(pos.x, pos.z);
        GameObject crew = SoldierClasses.MakeBot(t, SoldierClasses.BotTypeFor(WWFlyers.Net.NetEntities.NextId),
                (t == Team.Allies ? bc.AlliesLabel : bc.CentralLabel) + " Gunner",
                pos, Facing(t));
        crew.AddComponent<SoldierAnim>().rifle = bc.rifle;
        Setup(crew, t, TargetKind.Soldier, 14, 10, 0f);
        return crew;
    }

    // A player's own gun behind the line, placed in the widest gap between guns.
    public GameObject SpawnPlayerGun(Team t, PilotRecord rec, PlayerGun.Mode mode) {
        BattleCatalog bc = BattleCatalog.I;
        float z = bc.TrenchZ(t) + (t == Team.Allies ? -1 : 1) * 90f;    // behind the line
        float x = 0f, best = -1f;
        // Twelve random candidates are each scored by distance to the nearest living gun, with z
        // weighted at 0.2, and the highest wins. With no guns, the first candidate wins.
        for (int i = 0; i < 12; i++) {
            float c = ClearOfCaves(t, Random.Range(-260f, 260f));
            float nearest = float.MaxValue;
            foreach (Damageable d in Damageable.All)
                if (d != null && !d.Dead && d.kind == TargetKind.Gun)
                    nearest = Mathf.Min(nearest, Mathf.Abs(d.transform.position.x - c)
                                               + Mathf.Abs(d.transform.position.z - z) * 0.2f);
            if (nearest > best) { best = nearest; x = c; }  // widest gap on offer
        }
        Vector3 at = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);
        // rec.name is read here, so rec must be non-null.
        GameObject gun = UnitFactory.Make(bc.artillery, rec.name + "'s Cannon",
                bc.artilleryScale, bc.artilleryYaw, at, Facing(t), t, wreckable: true);
        Setup(gun, t, TargetKind.Gun, 90f, 120, 0f);
        Owner own = gun.GetComponent<Owner>();
        own.rec = rec; own.isHuman = true; own.playerName = rec.name;
        gun.GetComponent<Damageable>().displayName = rec.name;
        gun.AddComponent<PlayerGun>().Init(mode);
        if (rec != null) rec.lastBody = 2;
        return gun;
    }

    // A bot on foot in a player's body, hunting with its own class.
    public GameObject SpawnBotInfantry(Team t, PilotRecord rec) {
        BattleCatalog bc = BattleCatalog.I;
        float side = t == Team.Allies ? 1f : -1f;
        float x = Random.Range(-bc.fieldHalfWidth * 0.6f, bc.fieldHalfWidth * 0.6f);
        float z = bc.TrenchZ(t) + side * 12f;           // just behind the line
        Vector3 at = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);
        SoldierClass cls = SoldierClasses.BotPlayerClassFor(WWFlyers.Net.NetEntities.NextId);
        if (DemoDirector.Active) {     // -botclass N overrides the pick
            int forced;
            // A missing or non-numeric value keeps the random class, and out-of-range values are
            // clamped.
            if (int.TryParse(WWFlyers.Net.NetSession.ArgValue("-botclass") ?? "", out forced))
                cls = (SoldierClass)Mathf.Clamp(forced, 0, SoldierClasses.All.Length - 1);
        }
        GameObject body = SpawnPlayerSoldier(t, rec, at,
            Quaternion.LookRotation(new Vector3(0, 0, side)), cls);
        body.GetComponent<Owner>().isHuman = false;
        SoldierBot bot = body.AddComponent<SoldierBot>();
        bot.team = t; bot.hunt = true;
        bot.ApplyType((int)cls);                        // own class, own aim — not the army's
        Damageable hp = body.GetComponent<Damageable>();
        // Example: a class health of 100 gives a bot 40. This is set before Heal is called.
        hp.maxHealth = SoldierClasses.Of(cls).health * 0.4f;    // bots get less health
        hp.Heal();
        return body;
    }

    // A player on foot. The body comes from the era's FootGear catalog when
    // there is one, otherwise from the side's soldier.
    public GameObject SpawnPlayerSoldier(Team t, PilotRecord rec, Vector3 pos, Quaternion rot,
                                         SoldierClass cls = SoldierClass.Support) {
        BattleCatalog bc = BattleCatalog.I;
        GameObject pb = FootGear.I != null
            ? FootGear.I.BodyFor(MatchRules.CurrentEra, t, cls) : null;
        GameObject go = UnitFactory.Make(pb != null ? pb
                    : (t == Team.Allies ? bc.alliesSoldier : bc.centralSoldier),
                rec.name, bc.unitScale, bc.soldierYaw, pos, rot, t, wreckable: false);
        // WW1 clones keep only the era outfit; the class shows on the sleeves.
        if (pb == null && go.transform.childCount > 0)
            SoldierClasses.TintWW1(go.transform.GetChild(0).gameObject, t, cls);
        // WW2: hold this body's class weapon.
        if (pb != null && go.transform.childCount > 0)
            SoldierClasses.SwapHeld(go.transform.GetChild(0).gameObject, t, cls);
        SoldierClasses.Mark(go, t, (int)cls);   // human class now, not ally/central
        if (rec != null) { rec.lastBody = 1; rec.footClass = (int)cls; }
        go.AddComponent<SoldierAnim>().rifle = bc.rifle;
        // Health comes from the class. The body is worth 30 score and has no wreck delay.
        Setup(go, t, TargetKind.Soldier, SoldierClasses.Of(cls).health, 30, 0f);
        Owner own = go.GetComponent<Owner>();
        own.rec = rec; own.isHuman = true; own.playerName = rec.name;
        go.GetComponent<Damageable>().displayName = rec.name;
        return go;
    }

    /// <summary>
    /// Adds a Damageable, then a network id, then an Owner. Tanks and guns also get smoke. Returns
    /// go for chaining.
    /// </summary>
    static GameObject Setup(GameObject go, Team t, TargetKind kind, float hp, int score,
                            float wreckSeconds) {
        Damageable d = go.AddComponent<Damageable>();
        WWFlyers.Net.NetEntities.Assign(d);
        d.team = t; d.kind = kind; d.maxHealth = hp; d.scoreValue = score;
        d.destroyDelay = wreckSeconds;
        if (kind == TargetKind.Tank || kind == TargetKind.Gun)
            DamageSmoke.AddTo(go, kind);
        Owner o = go.AddComponent<Owner>(); o.team = t; o.playerName = go.name;
        return go;
    }
}
}
