using UnityEngine;

namespace WWFlyers
{
    /// The demo's virtual input for the foot soldier: DemoDirector writes it, FootSoldier reads it.
    public static class FootAuto
    {
        /// <summary>
        /// Process-wide static state read as one soldier's input.
        /// </summary>
        public static bool On, fire, scope, sprint, grenade;
        public static Vector2 look;   // degrees per second
        public static Vector2 move;   // x strafe, y forward
    }
}
