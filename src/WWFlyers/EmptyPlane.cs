using UnityEngine;

namespace WWFlyers
{
    /// A plane its pilot has left: it spills no crew, is never watched and is nobody's body.
    /// Nobody flies it: the guns fall silent and the nose eases down until it comes to grief.
    public class EmptyPlane : MonoBehaviour
    {
        PlaneController pc;
        PlaneGuns guns;

        void Awake()
        {
            pc = GetComponent<PlaneController>();
            guns = GetComponent<PlaneGuns>();
        }

        void Update()
        {
            // Cleared every frame, so whatever last set it cannot keep the guns going.
            if (guns != null) guns.firing = false;
            if (pc == null) return;
            // Set every frame over any other input; the slight push forward eases the nose down.
            pc.stick = new Vector2(0f, -0.1f);
            pc.yawInput = 0f;
            pc.throttleDelta = 0f;
        }
    }
}
