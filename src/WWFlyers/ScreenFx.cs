using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Full-screen effects in front of the main camera: a timed fire or blood frame,
    /// and a healing overlay that stays up until switched off.
    /// </summary>
    public static class ScreenFx
    {
        public const string Fire = "ScreenFire", Blood = "ScreenBlood";
        private static GameObject current;
        private static ScreenFrame heal;

        public static bool Showing => current != null;

        /// <summary>A camera filling effect, timed out on its own — and cut short by the next.</summary>
        public static void Show(string name, float seconds)
        {
            if (Application.isBatchMode) return;
            var cam = Camera.main;
            if (cam == null) return;
            // The previous effect is cut first. If the blood texture is then missing, nothing is
            // shown at all.
            Hide();
            if (name == Blood)
            {
                // The blood frame is the material's texture, drawn over the screen.
                var mat = Resources.Load<Material>("FxScreenBlood");
                var tex = mat != null ? mat.mainTexture : null;
                if (tex == null) return;
                current = new GameObject(name);
                var f = current.AddComponent<FrameOverlay>();
                f.tex = tex;
                f.seconds = seconds;
                f.tint = Color.white;
                // The overlay's alpha reaches zero at exactly this age, so destroying it here
                // removes no visible frame.
                Object.Destroy(current, seconds);
                return;
            }
            // Make returns null when the material is missing or unsupported, and Showing then
            // stays false.
            current = ScreenFrame.Make(name, "FxScreenFire", cam, seconds);
        }

        public static void Hide()
        {
            if (current != null) Object.Destroy(current);
            current = null;
        }

        /// <summary>The healing overlay holds until turned off, then fades away.</summary>
        public static void SetHealing(bool on)
        {
            if (Application.isBatchMode) return;
            // Repeated calls with true reuse the one overlay. After it has faded out and been
            // destroyed, heal compares equal to null, so the next call builds a new one.
            if (on && heal == null)
            {
                var cam = Camera.main;
                if (cam == null) return;
                var o = ScreenFrame.Make("ScreenHealing", "FxScreenHeal", cam, 0);
                if (o == null) return;
                heal = o.GetComponent<ScreenFrame>();
            }
            if (heal != null) heal.on = on;
        }
    }

    /// <summary>One full-screen quad, parented to the camera so it can't drift or lag.</summary>
    public class ScreenFrame : MonoBehaviour
    {
        public bool on = true;       // false = fading out, gone at zero (seconds 0)
        public Camera cam;
        public Material mat;
        public float seconds;        // > 0 = one timed shot
        private float born;
        private float fade;

        /// <summary>A full-screen material on a quad in front of the camera.</summary>
        public static GameObject Make(string name, string material, Camera cam, float seconds)
        {
            var mat = Resources.Load<Material>(material);
            if (mat == null || mat.shader == null || !mat.shader.isSupported)
                return null;
            var o = GameObject.CreatePrimitive(PrimitiveType.Quad);
            o.name = name;
            // With the collider gone, the quad takes no part in physics or raycasts.
            Object.Destroy(o.GetComponent<Collider>());
            var mr = o.GetComponent<MeshRenderer>();
            // Each frame gets its own copy, so setting _Fade never touches the shared asset.
            // OnDestroy frees the copy.
            mr.sharedMaterial = new Material(mat);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            o.transform.SetParent(cam.transform, false);
            var f = o.AddComponent<ScreenFrame>();
            f.cam = cam;
            f.mat = mr.sharedMaterial;
            f.seconds = seconds;
            f.born = Time.unscaledTime;
            f.Place();
            if (seconds > 0) Object.Destroy(o, seconds);
            return o;
        }

        void LateUpdate() => Place();

        void OnDestroy()
        {
            if (mat != null) Object.Destroy(mat);
        }

        /// <summary>Sized to exactly cover the frustum at the near plane, so there is no edge to see.</summary>
        void Place()
        {
            if (cam == null) { Destroy(gameObject); return; }
            // For example, a near plane of 0.3 gives d = 0.48, and a 60° field of view gives h =
            // 2·0.48·tan 30° ≈ 0.55.
            float d = Mathf.Max(0.05f, cam.nearClipPlane * 1.6f);
            float h = 2 * d * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            transform.localPosition = Vector3.forward * d;
            transform.localRotation = Quaternion.identity;
            // The 2% oversize keeps the quad's edges off screen.
            transform.localScale = new Vector3(h * cam.aspect * 1.02f, h * 1.02f, 1);
            float a;
            if (seconds > 0)
            {
                float t = Time.unscaledTime - born;
                // Fades in over 0.2 s and out over max(0.4 s, 40% of its life). For 3 s, the
                // fade-out starts at 1.8 s.
                a = Mathf.Clamp01(t / 0.2f) * Mathf.Clamp01((seconds - t) / Mathf.Max(0.4f, seconds * 0.4f));
            }
            else
            {
                // Rises over 0.35 s and falls over 0.6 s.
                fade = Mathf.MoveTowards(fade, on ? 1f : 0f, Time.unscaledDeltaTime / (on ? 0.35f : 0.6f));
                if (!on && fade <= 0f) { Object.Destroy(gameObject); return; }
                a = fade;
            }
            mat.SetFloat("_Aspect", cam.aspect);
            mat.SetFloat("_Fade", a);
        }
    }

    /// <summary>A texture stretched over the whole screen, fading in and out
    /// and slowly growing.</summary>
    public class FrameOverlay : MonoBehaviour
    {
        public static int Passes = 5;
        public Texture tex;
        public float seconds = 3f;
        public Color tint = Color.white;
        private float born;

        private void Start() { born = Time.unscaledTime; }

        private void OnGUI()
        {
            if (tex == null) return;
            float t = Time.unscaledTime - born;
            float a = Mathf.Clamp01(t / 0.15f) * Mathf.Clamp01((seconds - t) / Mathf.Max(0.4f, seconds * 0.4f));
            GUI.depth = 10;
            var old = GUI.color;
            GUI.color = new Color(tint.r, tint.g, tint.b, a);
            float grow = 1f + 0.04f * Mathf.Clamp01(t / seconds);   // the breath
            float w = Screen.width * grow, h = Screen.height * grow;
            var r = new Rect((Screen.width - w) * .5f, (Screen.height - h) * .5f, w, h);
            // Stacking passes thickens the frame: an alpha of 0.5 drawn five times covers about
            // 97%.
            for (int i = 0; i < Passes; i++) GUI.DrawTexture(r, tex, ScaleMode.StretchToFill, true);
            GUI.color = old;
        }
    }
}
