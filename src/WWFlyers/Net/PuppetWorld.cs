using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers.Net
{
    /// A client's replay of the server's world: puppets for every plane and ground unit, moved towards
    /// each snapshot, and the shots, launches and booms of each frame as visuals only.
    public static class PuppetWorld
    {
        /// UnitEnt.kind: what to rebuild (soldiers: Soldier + class type + 1, so 10 = plain infantry).
        public const byte Tank = 1, Gun = 2, Transport = 3, Soldier = 10, Collapse = 110;

        /// <summary>
        /// pos and rot are the target pose, and seen is the time of the last snapshot that held
        /// this puppet. The plane flag picks which snapshot clock applies and turns on forward
        /// extrapolation.
        /// </summary>
        class Puppet { public GameObject go; public Damageable d; public Vector3 pos; public Quaternion rot; public float speed, seen; public bool plane; }
        static readonly Dictionary<ushort, Puppet> all = new Dictionary<ushort, Puppet>();
        /// <summary>
        /// An id stays blocked for 3 s after its death.
        /// </summary>
        static readonly Dictionary<ushort, float> gone = new Dictionary<ushort, float>();   // died lately: late snapshots must not revive
        /// Our own bodies by server id: driven locally, only their health comes from the server.
        public static readonly Dictionary<ushort, Damageable> Own = new Dictionary<ushort, Damageable>();

        /// <summary>
        /// Puppets are aged against these times, not the current time, so if snapshots stop
        /// arriving the puppets stay where they are.
        /// </summary>
        static float lastPlanes, lastUnits;   // when the last snapshot of each came in

        /// <summary>
        /// Id 0 is never ours, and an own body that has been destroyed no longer counts.
        /// </summary>
        static bool Mine(ushort id) => id != 0 && Own.TryGetValue(id, out var d) && d != null;

        public static void Planes(PlaneEnt[] a)
        {
            // Without a plane catalog the whole snapshot is ignored, and the plane clock does not
            // advance.
            if (PlaneCatalog.I == null) return;
            lastPlanes = Time.time;
            foreach (var e in a ?? new PlaneEnt[0])
            {
                // Own and recently dead ids are handled by Health and skipped here.
                if (Health(e.id, e.hp)) continue;
                var p = Get(e.id);
                if (p == null)
                {
                    var defs = PlaneCatalog.I.planes;
                    // A def index outside the catalog is skipped, and it is tried again on the
                    // next snapshot.
                    if (e.def >= defs.Length) continue;
                    var go = PlaneFactory.BuildPuppet(defs[e.def], (Team)e.team, e.skin, NameOf(e.rec));
                    go.transform.SetPositionAndRotation(e.pos, e.rot);
                    p = Add(e.id, e.rec, go, true);
                }
                p.pos = e.pos; p.rot = e.rot; p.speed = e.speed; p.seen = Time.time;
                // The health byte is read back as a fraction; for example, 255 gives 1 and 128
                // gives about 0.5.
                p.d.SetHealthFraction(e.hp / 255f);
            }
        }

        public static void Units(UnitEnt[] a)
        {
            if (BattleCatalog.I == null) return;
            lastUnits = Time.time;
            foreach (var e in a ?? new UnitEnt[0])
            {
                if (Health(e.id, e.hp)) continue;
                var p = Get(e.id);
                // Decodes the 16-bit yaw from Snapshot into degrees around the vertical axis.
                Quaternion rot = Quaternion.Euler(0f, e.yaw * (360f / 65536f), 0f);
                if (p == null)
                {
                    var go = MakeUnit(e, rot);
                    // A unit the factories could not build is skipped, and it is tried again on
                    // the next snapshot.
                    if (go == null) continue;
                    p = Add(e.id, e.rec, go, false);
                }
                p.pos = e.pos; p.rot = rot; p.seen = Time.time;
                p.d.SetHealthFraction(e.hp / 255f);
                if (e.kind == Gun) { var bt = p.go.GetComponent<BarrelTilt>(); if (bt != null) bt.pitch = e.pitch; }
                else if (e.kind >= Soldier)
                {
                    // The canopy follows the flag: it is attached when the flag says chuting and
                    // none is present, and removed, with a ground chute spawned at the unit, when
                    // the flag clears.
                    var canopy = p.go.transform.Find(Chute.CanopyName);
                    bool chute = e.pitch == Paratrooper.NetChuting;
                    if (chute && canopy == null) Chute.AttachCanopy(p.go.transform, true);
                    else if (!chute && canopy != null) { Object.Destroy(canopy.gameObject); Chute.SpawnGround(e.pos); }
                }
            }
        }

        // our own body: take the server's health; a puppet that died lately stays dead
        static bool Health(ushort id, byte hp)
        {
            // For our own body, the server's health is applied and the rest of the entry is
            // ignored.
            if (Mine(id)) { Own[id].SetHealthFraction(hp / 255f); return true; }
            return gone.TryGetValue(id, out float t) && Time.time - t < 3f;
        }

        /// <summary>
        /// Entries whose GameObject has been destroyed are removed here, so callers build a fresh
        /// puppet.
        /// </summary>
        static Puppet Get(ushort id) { all.TryGetValue(id, out var p); if (p != null && p.go == null) { all.Remove(id); p = null; } return p; }

        /// <summary>
        /// A new puppet starts with its target equal to where it was built, so it does not move
        /// until the next snapshot.
        /// </summary>
        static Puppet Add(ushort id, int rec, GameObject go, bool plane)
        {
            var d = go.GetComponent<Damageable>();
            d.netId = id; d.recId = rec;
            var p = new Puppet { go = go, d = d, pos = go.transform.position, rot = go.transform.rotation, plane = plane };
            all[id] = p;
            return p;
        }

        static string NameOf(int rec)
        {
            var mm = MatchManager.I;
            // A linear search of the match records; an id of 0 or an unknown id gives "".
            if (mm != null && rec != 0) foreach (var r in mm.Records) if (r.id == rec) return r.name;
            return "";
        }

        // rebuilt from the id the way ArmySpawner seeds the look
        static GameObject MakeUnit(UnitEnt e, Quaternion rot)
        {
            // Tank looks are picked from the entity id, so the same id always builds the same
            // model.
            var bc = BattleCatalog.I;
            Team t = (Team)e.team;
            string side = t == Team.Allies ? bc.AlliesLabel : bc.CentralLabel;
            GameObject go; TargetKind k;
            if (e.kind == Tank)
            {
                go = UnitFactory.Make(t == Team.Allies ? bc.AlliesTankFor(e.id) : bc.CentralTankFor(e.id), side + " Tank",
                                      bc.tankHullScale, bc.tankYaw, e.pos, rot, t, true);
                k = TargetKind.Tank;
            }
            else if (e.kind == Gun)
            {
                go = UnitFactory.Make(bc.artillery, "Artillery", bc.artilleryScale, bc.artilleryYaw, e.pos, rot, t, true);
                go.AddComponent<BarrelTilt>().smooth = true;
                k = TargetKind.Gun;
            }
            else if (e.kind == Transport) { go = TransportFactory.Build(t, e.id, e.pos, rot); k = TargetKind.Tank; }
            else
            {
                string n = NameOf(e.rec);
                // Bots show their record's name when it has one, otherwise the side label.
                go = SoldierClasses.MakeBot(t, e.kind - Soldier - 1, n.Length > 0 ? n : side + " Soldier", e.pos, rot);
                go.AddComponent<SoldierAnim>().rifle = bc.rifle;
                k = TargetKind.Soldier;
            }
            if (go == null) return null;
            var d = go.AddComponent<Damageable>();
            // maxHealth is a fixed 100 because snapshots set health only as a fraction.
            d.team = t; d.kind = k; d.maxHealth = 100f;
            d.destroyDelay = k == TargetKind.Tank ? 25f : 0f;
            if (k != TargetKind.Soldier) DamageSmoke.AddTo(go, k);
            return go;
        }

        /// Moves every puppet towards its last reported state, and drops those the snapshots left out.
        public static void Tick(float dt)
        {
            // At 60 fps, k = 1 - e^(-10/60), which is about 0.15, so roughly 15% of the gap closes
            // each frame.
            float k = 1f - Mathf.Exp(-10f * dt);
            List<ushort> drop = null;
            foreach (var kv in all)
            {
                var p = kv.Value;
                // A puppet is dropped when its object is gone or when it has been missing from the
                // latest snapshot of its kind for more than 1 s.
                if (p.go == null || (p.plane ? lastPlanes : lastUnits) - p.seen > 1f) { (drop ??= new List<ushort>()).Add(kv.Key); continue; }
                var t = p.go.transform;
                // Planes keep flying along their last heading at their reported speed between
                // snapshots.
                if (p.plane) p.pos += p.rot * Vector3.forward * (p.speed * dt);
                t.SetPositionAndRotation(Vector3.Lerp(t.position, p.pos, k), Quaternion.Slerp(t.rotation, p.rot, k));
            }
            // Removal waits until after the loop, because the dictionary cannot change while it is
            // being enumerated.
            if (drop != null) foreach (var id in drop) { if (all[id].go != null) Object.Destroy(all[id].go); all.Remove(id); }
        }

        /// Drops a puppet quietly (it turned out to be our own body).
        public static void Remove(ushort id) { var p = Get(id); if (p != null) { all.Remove(id); Object.Destroy(p.go); } }

        /// The server says this one died: play its death here.
        public static void Died(ushort id)
        {
            // The death time is recorded even when no puppet exists, so a late snapshot cannot
            // build one.
            gone[id] = Time.time;
            var p = Get(id);
            if (p == null) return;
            all.Remove(id);
            // Planes also call AirshipMarker.TryPlay at their position before dying.
            if (p.plane) AirshipMarker.TryPlay(p.go.transform.position);
            p.d.Die();
        }

        public static void Events(EventsMsg m)
        {
            var bc = BattleCatalog.I;
            if (m.shots != null)
                foreach (var s in m.shots)
                    if (!Mine(s.src)) Tracer.FireVisual(s.from, s.dir, s.speed, s.width / 100f);
            if (m.launches != null)
                foreach (var l in m.launches)
                {
                    // Launch kind 0 is a bomb and skips our own bombs; grenade launches are
                    // replayed with no owner as visuals; every other kind is a shell.
                    if (l.kind == 0) { if (!Mine(l.src)) LaunchVisualBomb(l.from, l.vel); }
                    else if (l.kind == Grenade.LaunchKind) Grenade.Launch(l.from, l.vel, null, true);
                    else
                    {
                        var go = Shell.LaunchVisual(bc != null ? bc.shellPrefab : null, l.from, l.vel, 0.7f);
                        if (Mine(l.src)) PlayerGun.NotifyFired(go);   // our own cannon's round: the gunner camera follows it
                    }
                }
            if (m.booms != null)
                foreach (var b in m.booms)
                {
                    // Each boom kind maps to one visual effect, and unknown kinds show nothing.
                    if (b.kind == 100) FxLibrary.BombImpact(b.pos, Bomb.BombScale);
                    else if (b.kind == 101) FxLibrary.ShellImpact(b.pos, 3f);
                    else if (b.kind == 102) FxLibrary.TankShellImpact(b.pos, Bomb.TankShellScale);
                    else if (b.kind == FlakGun.BurstKind) FlakGun.BurstVisual(b.pos);
                    else if (b.kind == Collapse) CityBuilding.CollapseAt(b.pos);
                    // grenades (103) burst by themselves as visuals
                }
        }

        /// A falling bomb that only looks the part: no damage, nothing sent.
        public static GameObject LaunchVisualBomb(Vector3 pos, Vector3 vel)
        {
            var go = Bomb.CreateVisual();
            FxLibrary.AttachBombWhistle(go);
            FxLibrary.AttachShellSmoke(go.transform);
            // A near-zero velocity uses the identity rotation, because LookRotation needs a
            // non-zero direction.
            go.transform.SetPositionAndRotation(pos, vel.sqrMagnitude > 0.01f ? Quaternion.LookRotation(vel) : Quaternion.identity);
            var b = go.AddComponent<Bomb>();
            b.visualOnly = true;
            b.Launch(vel);
            return go;
        }

        public static void Clear()
        {
            foreach (var p in all.Values) if (p.go != null) Object.Destroy(p.go);
            // Own is cleared here too, so no body from a past session is treated as ours.
            all.Clear(); gone.Clear(); Own.Clear();
        }
    }
}
