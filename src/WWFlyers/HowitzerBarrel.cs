/*
 * Holds one public float, restDeg, that Unity serialises for the component.
 */
using UnityEngine;

namespace WWFlyers
{
    public class HowitzerBarrel : MonoBehaviour
    {
        public float restDeg;
    }
}
