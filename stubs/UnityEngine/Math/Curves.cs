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

        // Cubic Hermite between neighbouring keys; clamped to the end values outside the keyed range.
        public float Evaluate(float t)
        {
            int n = k.Length;
            if (n == 0) return 0f;
            if (t <= k[0].time) return k[0].value;
            if (t >= k[n - 1].time) return k[n - 1].value;
            int i = 0;
            while (t > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }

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
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }

        // Linear blend between keys, colour and alpha separately.
        public Color Evaluate(float t)
        {
            Color c = Color.white;
            int n = colorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n - 1 && t > colorKeys[i + 1].time) i++;
                GradientColorKey a = colorKeys[i], b = colorKeys[i + 1 < n ? i + 1 : i];
                c = Color.Lerp(a.color, b.color, b.time > a.time ? (t - a.time) / (b.time - a.time) : 0f);
            }
            int m = alphaKeys.Length;
            if (m > 0)
            {
                int i = 0;
                while (i < m - 1 && t > alphaKeys[i + 1].time) i++;
                GradientAlphaKey a = alphaKeys[i], b = alphaKeys[i + 1 < m ? i + 1 : i];
                c.a = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (t - a.time) / (b.time - a.time) : 0f);
            }
            else c.a = 1f;
            return c;
        }
    }
}
