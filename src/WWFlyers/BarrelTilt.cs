using UnityEngine;

namespace WWFlyers {

// Pitches a howitzer's cannon arm to a set angle. The arm's axle is its one
// mesh-child's offset from its origin, so this works for any arm.
public class BarrelTilt : MonoBehaviour {
    public float pitch = 40f;          // aim in the pivot's own space
    public bool smooth;                // ease to the level, instead of snapping

    Transform arm;
    Vector3 axis;
    Quaternion baseLocal;
    float rest;                        // the rig's built-in level
    float cur;

    void Awake() {                              // find the arm, join the rest pose
        foreach (Transform t in GetComponentsInChildren<Transform>())
            if (t.name == "Cannon Arm") { arm = t; break; }
        if (arm == null || arm.childCount == 0) {
            // no usable arm on the model — build the howitzer rig instead
            float lvl;
            arm = HowitzerRig.Build(transform, out lvl);
            // If the rig can't be built, arm stays null and LateUpdate does nothing.
            if (arm == null) return;
            axis = Vector3.right; baseLocal = arm.localRotation;
            rest = lvl; cur = pitch;
            Apply();
            return;
        }
        Vector3 barrel = arm.TransformDirection(arm.GetChild(0).localPosition.x < 0
                                                    ? Vector3.left : Vector3.right);
        // The axis is in the parent's space, because localRotation is applied in that space.
        axis = Vector3.Cross(Vector3.up, arm.parent.InverseTransformDirection(barrel)).normalized;
        baseLocal = arm.localRotation;
        Vector3 d = (arm.GetChild(0).position - arm.position).normalized;
        // The clamp keeps Asin from getting a y just past ±1.
        rest = Mathf.Asin(Mathf.Clamp(d.y, -1f, 1f)) * Mathf.Rad2Deg
               * (Vector3.Dot(d, barrel) >= 0 ? 1f : -1f);
        cur = pitch;
        Apply();
    }

    void LateUpdate() {                         // after every animation pass
        if (arm == null) return;
        // Eases at the same speed at any frame rate. Each frame closes 1−e^(−10·dt) of the gap, so
        // about 63% when dt is 0.1 s.
        cur = smooth ? Mathf.Lerp(cur, pitch, 1f - Mathf.Exp(-10f * Time.deltaTime)) : pitch;
        Apply();
    }

    void Apply() {
        // Turns by the gap from rest on top of the starting pose, negated so a higher pitch raises
        // the barrel. With pitch 40 and rest 10, the arm lifts 30° from its pose.
        arm.localRotation = Quaternion.AngleAxis(-(cur - rest), axis) * baseLocal;
    }
}
}
