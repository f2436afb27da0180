using UnityEngine;

namespace WWFlyers
{
    /// <summary>Spins the wheels about an axis in LOCAL space so it reads right
    /// for scene-transformed decor rather than being eaten by parent rotations.
    /// Picks the spin axis as the longest side of the mesh bounds.</summary>
    public class WheelSpinner : MonoBehaviour
    {
        public float degreesPerSecond = 1100f;

        Vector3 localHub, localAxis = Vector3.right;

        void Start()
        {
            var mf = GetComponent<MeshFilter>();
            // Disables itself when there is no mesh, so Update never runs.
            if (mf == null || mf.sharedMesh == null) { enabled = false; return; }
            var b = mf.sharedMesh.bounds;
            localHub = b.center;
            // Ties prefer x, then y. For example, bounds of (0.2, 0.8, 0.8) pick up.
            localAxis = b.size.x >= b.size.y && b.size.x >= b.size.z ? Vector3.right
                      : b.size.y >= b.size.z ? Vector3.up : Vector3.forward;
        }

        void Update()
        {
            transform.RotateAround(transform.TransformPoint(localHub),
                transform.TransformDirection(localAxis), degreesPerSecond * Time.deltaTime);
        }
    }
}
