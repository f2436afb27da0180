using UnityEngine;
using UnityEngine.InputSystem;

namespace WWFlyers
{
    /// The main camera behind the player's plane, or in its cockpit (the camera key switches).
    /// The mouse wheel zooms; all the way in over open ground it comes down to soldier level.
    /// MatchManager turns it on and off; it steps aside while another camera drives.
    public class ChaseCamera : MonoBehaviour
    {
        public Transform target;
        public bool cockpit;
        public float dist = 16f, minDist = 5f, maxDist = 60f;

        static bool On(Behaviour b) => b != null && b.enabled;

        void LateUpdate()
        {
            // Steps aside while the local pilot is on foot or another camera on this object is
            // enabled, so two scripts never fight over the transform.
            if (FootSoldier.Local != null || On(GetComponent<FootDeathCam>()) || On(GetComponent<SpectatorCam>())
                || On(GetComponent<GunnerCam>()) || On(GetComponent<VictoryCam>()))
                return;
            var t = target;
            if (t == null) return;   // the plane is gone: hold the view where it went down

            var mouse = Mouse.current;
            float scroll = mouse != null && !GameUI.UiBlocking ? mouse.scroll.ReadValue().y : 0f;
            // Each wheel notch scales distance by 12%: at 16, scrolling in gives 14.08 and out
            // gives 17.92, always held within minDist..maxDist.
            if (Mathf.Abs(scroll) > 0.01f) dist = Mathf.Clamp(dist * (1f - Mathf.Sign(scroll) * 0.12f), minDist, maxDist);

            if (cockpit)
            {
                transform.SetPositionAndRotation(t.TransformPoint(new Vector3(0f, 1.2f, 0.4f)), t.rotation);
                return;
            }
            float dt = Time.deltaTime;
            // Halving the vertical part of the heading keeps the camera from swinging straight
            // above or below the plane in steep climbs and dives.
            Vector3 flat = t.forward; flat.y *= 0.5f;
            Vector3 want = t.position - flat.normalized * dist + Vector3.up * dist * 0.25f;
            // Keep off the ground; zoomed right in, down to a soldier's eye height.
            float floor = BattleCatalog.TerrainHeight(want.x, want.z) + Mathf.Lerp(1.7f, 4f, Mathf.InverseLerp(minDist, minDist * 3f, dist));
            if (want.y < floor) want.y = floor;
            // Exponential smoothing is frame-rate independent: at 60 fps it closes about 9.5% of
            // the gap per frame.
            transform.position = Vector3.Lerp(transform.position, want, 1f - Mathf.Exp(-6f * dt));
            transform.rotation = Quaternion.Slerp(transform.rotation,
                Quaternion.LookRotation(t.position + t.forward * 12f - transform.position, Vector3.up), 1f - Mathf.Exp(-8f * dt));
        }
    }
}
