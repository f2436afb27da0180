/*
 * Fires gunfire from fixed mount points on an enemy bomber or airship. Setup or SetupAirship must
 * run first: each calls Init to fetch sibling components, then places mounts in the bomber's local
 * space, and Update does nothing while no mount exists. On the host, Update looks for the nearest
 * enemy plane four times a second and sets Attacked. Each mount then aims with lead at that plane
 * if it lies inside the mount's cone, or fires along the mount's own direction while the bomber's
 * guns fire. Clients only draw tracers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    // ---------- enemy bomber point defence ----------------------------------------
    // Drives the bomber's fixed gun mounts: each mount fires at a plane that attacks
    // the bomber when it is inside the mount's cone, or fires with the bomber's own guns.
    public class BomberTurrets : MonoBehaviour
    {
        public float fireRate = 6f;
        public float damage = 7f;
        public float spreadDeg = 2.5f;
        public float cone = 80f;
        public float range = 650f;
        readonly List<Mount> mounts = new();
        PlaneGuns guns; PlaneController plane; Owner owner; Damageable dmg, foe;
        float nextScan;
        /// <summary>
        /// Starts far in the past so the 2.5 second recent-hit window is closed at spawn.
        /// </summary>
        float lastHit = -99f;
        public bool Attacked { get; private set; }

        void Init()
        {
            guns = GetComponent<PlaneGuns>(); plane = GetComponent<PlaneController>();
            owner = GetComponent<Owner>(); dmg = GetComponent<Damageable>();
            if (dmg != null) dmg.Damaged += _ => lastHit = Time.time;
        }
        /// <summary>
        /// local and dir are in the bomber's local space; next is the earliest time this mount may
        /// fire again.
        /// </summary>
        class Mount { public Vector3 local, dir; public float next; public float cone = 80f; }

        public void SetupAirship(GameObject art, Bounds b)
        {
            Init();
            // the one fixed gun the art carries
            var g = new Vector3(0, b.min.y + 0.8f, b.center.z + b.size.z * 0.10f);
            // Moves the mount to the named renderer's centre, converted to local space, and keeps
            // the bounds-based guess if no renderer matches.
            foreach (var r in art.GetComponentsInChildren<Renderer>()) if (r.name.Equals("Gun_01", System.StringComparison.OrdinalIgnoreCase)) g = transform.InverseTransformPoint(r.bounds.center);
            mounts.Add(new Mount { local = g + Vector3.down * 0.4f, dir = Vector3.down, cone = 100f });
            fireRate = 5f; damage = 9f; range = 560f;
        }

        public void Setup(GameObject art, Bounds b)
        {
            Init();
            // find the turret renders the model put high on its roof and under its belly
            var hi = new Vector3(0, b.max.y, b.center.z + b.size.z * 0.05f);
            var lo = new Vector3(0, b.min.y, b.center.z);
            foreach (var r in art.GetComponentsInChildren<Renderer>())
            {
                var n = r.name.ToLowerInvariant();
                if (n.Contains("roof")) hi = transform.InverseTransformPoint(r.bounds.center);
                else if (n.Contains("lower")) lo = transform.InverseTransformPoint(r.bounds.center);
            }
            // Tail mount sits at the rear end of the bounds and points backwards.
            mounts.Add(new Mount { local = new Vector3(0, b.center.y + b.size.y * 0.2f, b.min.z + 0.4f), dir = Vector3.back, cone = cone });            // tail gun
            mounts.Add(new Mount { local = hi + Vector3.up * 0.3f, dir = Vector3.up, cone = cone });
            mounts.Add(new Mount { local = lo + Vector3.down * 0.3f, dir = Vector3.down, cone = cone });
        }

        void Update()
        {
            if (mounts.Count == 0 || MatchManager.RoundOver || (dmg != null && dmg.Dead)) return;
            var client = Net.NetSession.IsClientMode;
            // Attacked stays true for 2.5 s after the last hit, or while the foe is within 450
            // units and points within 30 degrees of the bomber.
            if (!client && Time.time >= nextScan) { nextScan = Time.time + 0.25f; foe = Damageable.Nearest(owner != null ? owner.team : Team.Allies, transform.position, range, Damageable.Mask(TargetKind.Plane)); Attacked = (Time.time - lastHit < 2.5f) || (foe != null && (foe.transform.position - transform.position).sqrMagnitude < 450 * 450 && Vector3.Angle(foe.transform.forward, transform.position - foe.transform.position) < 30); }
            var fire = guns != null && guns.firing;
            foreach (var m in mounts)
            {
                if (Time.time < m.next) continue;
                var origin = transform.TransformPoint(m.local);
                var fwd = transform.TransformDirection(m.dir);
                var dir = fwd; bool on = false;
                if (!client && Attacked && foe != null && !foe.Dead)
                {
                    var p = foe.GetComponent<PlaneController>();
                    var d = foe.transform.position - origin;
                    // Leads by the shot's flight time at 420 units per second: a foe 420 units
                    // away moving at 100 units per second is aimed 100 units ahead.
                    var target = foe.transform.position + (p != null ? p.Velocity * (d.magnitude / 420f) : Vector3.zero);
                    if (Vector3.Angle(fwd, target - origin) < m.cone) { dir = (target - origin).normalized; on = true; }
                }
                if (on || fire)
                {
                    // Each mount keeps its own timer, so with fireRate 6 every mount fires about
                    // every 0.167 s.
                    m.next = Time.time + 1f / fireRate;
                    var rot = Quaternion.LookRotation(dir) * Quaternion.Euler(Random.Range(-spreadDeg, spreadDeg), Random.Range(-spreadDeg, spreadDeg), 0);
                    // The bomber's velocity goes to the tracer so shots carry the bomber's motion.
                    var v = plane != null ? plane.Velocity : Vector3.zero;
                    if (client) Tracer.FireVisual(origin, rot * Vector3.forward, 420f, .18f, v, 1.4f);
                    else Tracer.Fire(origin, rot, owner, 420f, damage, v, 1.4f, .18f, true);
                }
            }
        }
    }

    public class BoneSpinner : MonoBehaviour
    {
        public float degreesPerSecond = 1500f;
        /// <summary>
        /// Spins about the root's forward axis in world space: at 60 fps and 1500 degrees per
        /// second that is 25 degrees per frame.
        /// </summary>
        void Update() { transform.Rotate(transform.root.forward, degreesPerSecond * Time.deltaTime, Space.World); }
    }
}
