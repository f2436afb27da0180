using Net = WWFlyers.Net;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>Bot-flown planes that are shot down spill their crew out in chutes: bombers 0-3
    /// crewmen, fighters rarely one.</summary>
    public static class Bailout
    {
        public static void OnPlaneKilled(Damageable plane)
        {
            var net = Net.NetSession.I;
            // Only a host or an offline session spawns bailouts; clients return here.
            if (net != null && net.Mode == Net.NetMode.Client) return;
            EscortDirector esc = EscortDirector.I;
            if (esc == null || !esc.Running || plane == null) return;
            if (plane.GetComponent<EmptyPlane>() != null) return;
            // Human-flown planes never bail out; only bots do.
            var po = plane.GetComponent<Owner>();
            if (po != null && po.isHuman) return;
            bool bomber = esc.IsBomber(plane);
            // Random.Range with ints excludes the maximum, so bombers lose 0 to 3 crewmen; a
            // fighter loses one with a 10% chance.
            int crew = bomber ? Random.Range(0, 4) : (Random.value < 0.1f ? 1 : 0); // fighters rarely, bombers 0-3
            if (crew == 0) return;

            Vector3 p = plane.transform.position;
            // Low groundings are crashes: the pilot is in his cockpit, not in the air
            if (!Physics.Raycast(p, Vector3.down, out RaycastHit gh, 4000f, -1,
                    QueryTriggerInteraction.Ignore) || gh.distance < 60f)
                return; // too low for anyone to chute from

            PlaneController pc = plane.GetComponent<PlaneController>();
            // Crewmen start with the plane's velocity, or at rest without a PlaneController.
            Vector3 inherit = pc != null ? pc.Velocity : Vector3.zero;
            ArmySpawner spawner = Object.FindFirstObjectByType<ArmySpawner>();
            if (spawner == null) return;
            // An empty display name falls back to a generic label.
            string who = plane.displayName.Length > 0 ? plane.displayName : (bomber ? "A bomber" : "A pilot");
            BattleStats.RaiseFeed(bomber ? who + ": " + crew + " bailed out" : who + " bailed out", plane.team);
            spawner.StartCoroutine(spawner.BailOut(plane.team, p, inherit, crew, bomber ? "Bomber crew" : "Pilot"));
        }
    }
}
