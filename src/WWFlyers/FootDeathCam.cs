using UnityEngine;

namespace WWFlyers
{
    // Spectator for a dead foot soldier: the viewpoint is fixed in space, high, drifting in a
    // wide lazy circle over where he died, and always looking at the same place. Stops when
    // the match is no longer playing, when another camera (chase, spectator, victory) takes
    // over, when a local foot soldier exists again, or after 12s.
    public class FootDeathCam : MonoBehaviour
    {
        Vector3 spot;
        float born;

        public static void Begin(Camera cam, Vector3 at)
        {
            var f = cam.GetComponent<FootDeathCam>();
            if (f == null) f = cam.gameObject.AddComponent<FootDeathCam>();
            // Reuses any existing component and restarts the 12s clock.
            f.spot = at; f.born = Time.time; f.enabled = true;
        }

        void LateUpdate()
        {
            var m = MatchManager.I;
            var chase = GetComponent<ChaseCamera>();
            var spectator = GetComponent<SpectatorCam>();
            var vic = GetComponent<VictoryCam>();
            if (m == null || m.State != MatchState.Playing
                || (chase != null && chase.enabled) || (spectator != null && spectator.enabled) || (vic != null && vic.enabled)
                || FootSoldier.Local != null || Time.time - born > 12f)
            { Destroy(this); return; }
            float t = Time.time - born;
            // Radius grows as 8+3t and height as 5+4t while the angle turns 0.3 rad/s; at t=10 the
            // target is 38 units out and 45 up.
            Vector3 want = spot + new Vector3(Mathf.Sin(t * 0.3f), 0f, Mathf.Cos(t * 0.3f)) * (8f + t * 3f)
                                + Vector3.up * (5f + t * 4f);
            // Using 1-exp(-k·dt) keeps smoothing frame-rate independent: about 86% of the gap
            // closes per second.
            transform.position = Vector3.Lerp(transform.position, want, 1f - Mathf.Exp(-2f * Time.deltaTime));
            transform.rotation = Quaternion.Slerp(transform.rotation,
                Quaternion.LookRotation(spot - transform.position), 1f - Mathf.Exp(-4f * Time.deltaTime));
        }
    }
}
