// Stands in for Unity's AnimationCurve, Keyframe, Gradient, GradientColorKey and GradientAlphaKey.
namespace UnityEngine
{
    public partial struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
    }

    public partial class AnimationCurve
    {
        Keyframe[] k;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys { get => (Keyframe[])k.Clone(); set => k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); }

        // Unity's spline slope: weighted mean of the neighbouring secant slopes (end keys use their one secant).
        public void SmoothTangents(int index, float weight)
        {
            int n = k.Length;
            if (n < 2 || index < 0 || index >= n) return;
            float m;
            if (index == 0) m = Slope(k[0], k[1]);
            else if (index == n - 1) m = Slope(k[n - 2], k[n - 1]);
            else m = (1f + weight) * 0.5f * Slope(k[index - 1], k[index]) + (1f - weight) * 0.5f * Slope(k[index], k[index + 1]);
            k[index].inTangent = k[index].outTangent = m;
        }
        static float Slope(Keyframe a, Keyframe b) { float dx = b.time - a.time; return dx != 0f ? (b.value - a.value) / dx : 0f; }
    }

    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public partial struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public partial class Gradient
    {
        /// <summary>
        /// colorKeys and alphaKeys are plain array fields, and SetKeys stores the arrays it is
        /// given, so later edits to those arrays change the gradient; Unity's properties and
        /// SetKeys copy the keys.
        /// </summary>
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
    }
}
