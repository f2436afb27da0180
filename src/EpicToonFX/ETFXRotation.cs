/*
 * Spins its object each frame by rotateVector degrees per second, in local or world space;
 * multiplying by Time.deltaTime makes, say, (0, 90, 0) a quarter turn per second at any frame
 * rate.
 */
using UnityEngine;

namespace EpicToonFX
{
    public class ETFXRotation : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {
            if (rotateSpace == spaceEnum.Local)
            {
                transform.Rotate(rotateVector * Time.deltaTime);
            }
            if (rotateSpace == spaceEnum.World)
            {
                transform.Rotate(rotateVector * Time.deltaTime, Space.World);
            }
        }
        public enum spaceEnum
        {
            Local,
            World
        }
        [Header("Rotate axises by degrees per second")]
        public Vector3 rotateVector = Vector3.zero;
        public spaceEnum rotateSpace;
    }
}
