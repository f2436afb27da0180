// Stands in for Unity's Random: one shared generator, Range(float) inclusive, Range(int) max-exclusive.
namespace UnityEngine
{
    public static partial class Random
    {
        static readonly System.Random R = new System.Random();

        public static float value => R.Next(0x1000001) / (float)0x1000000;
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => min < max ? R.Next(min, max) : min > max ? R.Next(max + 1, min + 1) : min;

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
                return p;
            }
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 p;
                do p = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
                return p;
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 p;
                do p = insideUnitSphere; while (p.sqrMagnitude < 1e-4f);
                return p.normalized;
            }
        }
    }
}
