using UnityEngine;

namespace WWFlyers
{
    /// <summary>Rotates the prop about its own centre, around the plane's nose axis
    /// (in the plane's LOCAL space, so banking swings it like a real propeller).</summary>
    public class PropSpinner : MonoBehaviour
    {
        public float degreesPerSecond = 1500f;
        public Vector3? hub;                // local hub point; null = mesh bounds centre
        Vector3 localHub;
        Vector3 localAxis = Vector3.forward;

        void Start()
        {
            var mf = GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) { enabled = false; return; }
            // A hub left null falls back to the mesh bounds centre.
            localHub = hub ?? mf.sharedMesh.bounds.center;
            // The nose axis is taken once, at Start, and stored in the prop's local space. Later
            // rotation of the plane carries the axis with it.
            localAxis = transform.InverseTransformDirection(transform.root.forward).normalized;
        }

        void Update()
        {
            transform.RotateAround(transform.TransformPoint(localHub),
                transform.TransformDirection(localAxis), degreesPerSecond * Time.deltaTime);
        }
    }
}
