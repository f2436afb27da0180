using System.Collections.Generic;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    // A thrown grenade: leaves the hand with the thrower's velocity, falls, tumbles, and goes
    // off on the first real impact — a live non-soldier target it hits detonates on the spot,
    // reaching the ground detonates where it is, and one still flying after 8s is removed.
    // Detonations go out as ordinary booms, which every peer shows; only the machine that
    // threw it deals the damage.
    public class Grenade : MonoBehaviour
    {
        /// <summary>
        /// Blast reach in metres. A soldier inside it is killed outright, and any other target
        /// inside it takes damage that falls off with distance.
        /// </summary>
        public const float Radius = 10f;
        public const float FxScale = 1.5f;
        public const float DirectArmour = 150f;        // for what it hits directly
        public const float BlastArmour = 90f;
        public const byte LaunchKind = 3, BoomKind = 103;  // NetEvents launch / boom kinds

        public Owner owner;
        public bool visualOnly;                        // looked after by another machine
        Vector3 vel;
        float t;
        Vector3 spin;

        public static GameObject Launch(Vector3 from, Vector3 vel, Owner owner, bool visual)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Destroy(go.GetComponent<Collider>());      // impacts come from the sweep in Update
            go.name = visual ? "Grenade (visual)" : "Grenade";
            go.transform.position = from;
            go.transform.localScale = new Vector3(0.55f, 0.7f, 0.55f);
            var r = go.GetComponent<Renderer>();
            r.material.color = new Color(0.16f, 0.2f, 0.1f);   // canvas olive
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var g = go.AddComponent<Grenade>();
            g.vel = vel; g.owner = owner; g.visualOnly = visual;
            g.spin = Random.insideUnitSphere * 540f;
            // Only the throwing machine announces the launch. Visual-only grenades never send it,
            // so a launch is not echoed back out.
            if (!visual) NetEvents.Launch(from, vel, LaunchKind, 0);
            return go;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            Vector3 prev = transform.position;
            vel += Physics.gravity * dt;
            transform.position += vel * dt;
            transform.Rotate(spin * dt, Space.World);

            Vector3 pos = transform.position;
            Vector3 step = pos - prev;
            float mag = step.magnitude;
            // airborne only — the throw point can be inside a collider, and a sweep that
            // can't start outside isn't a hit
            if (t > 0.12f && mag > 0.0001f &&
                Physics.SphereCast(prev, 0.25f, step / mag, out var hit, mag, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                var d = hit.collider.GetComponentInParent<Damageable>();
                // Soldiers don't stop the grenade; it carries on to the ground, and the blast
                // deals with them there.
                if (d != null && !d.Dead && d.kind != TargetKind.Soldier && d.kind != TargetKind.VirtualSoldier)
                {
                    // The step this frame may have carried it past the surface, so it is moved
                    // back to the point of contact.
                    transform.position = hit.point;
                    Detonate(hit.point, d);
                    return;
                }
            }
            float ground = BattleCatalog.TerrainHeight(pos.x, pos.z);
            // There is a 0.15m margin, so a grenade skimming the ground goes off instead of
            // sinking in.
            if (pos.y <= ground + 0.15f)
            { Detonate(pos, null); return; }
            if (t > 8f) Destroy(gameObject);           // thrown at the sky — it vanishes rather than lingering
        }

        void Detonate(Vector3 p, Damageable struck)
        {
            if (!visualOnly)
            {
                if (!MatchManager.RoundOver)
                {
                    // The loop walks a copy, so it survives if Hit adds to or removes from
                    // Damageable.All.
                    foreach (var d in new List<Damageable>(Damageable.All))
                    {
                        if (d == null || d.Dead || d.Immune) continue;
                        if (d.kind == TargetKind.Structure || d.kind == TargetKind.VirtualSoldier) continue;
                        // Targets on Team.None are always hit. Teammates are spared unless
                        // FriendlyFire is on.
                        if (owner != null && d.team == owner.team && d.team != Team.None && !MatchRules.FriendlyFire) continue;
                        // The directly struck target takes a flat 150 with no falloff, even if its
                        // root lies beyond Radius.
                        if (d == struck) { d.Hit(DirectArmour, owner, "GRENADE"); continue; }
                        float dist = Vector3.Distance(p, d.transform.position);
                        // non-soldiers: distance to the collider's surface, not to the root
                        if (d.kind != TargetKind.Soldier) {
                            var col = d.GetComponent<Collider>();
                            if (col != null) dist = Mathf.Min(dist, Vector3.Distance(p, col.bounds.ClosestPoint(p)));
                        }
                        // Inside the radius, non-soldiers take 90 scaled down linearly to 30% at
                        // the edge: 90 at 0m, 58.5 at 5m, 27 at 10m.
                        if (dist > Radius) continue;
                        // soldiers inside the radius are thrown and killed outright
                        if (d.kind == TargetKind.Soldier)
                        {
                            FlyingBody.Launch(d.transform, p, Radius);
                            d.Hit(9999f, owner, "GRENADE");
                        }
                        else d.Hit(BlastArmour * (1f - dist / Radius * 0.7f), owner, "GRENADE");
                    }
                }
                // The boom goes out even after the round is over; only the damage is skipped then.
                NetEvents.Boom(p, BoomKind, false, owner != null ? (byte)owner.team : (byte)Team.None);
            }
            // The effect plays on every machine, visual copies included.
            FxLibrary.BombImpact(p, FxScale);
            Destroy(gameObject);
        }

        void OnDestroy() { var r = GetComponent<Renderer>(); if (r != null) Destroy(r.sharedMaterial); }   // the olive copy made in Launch
    }
}
