using UnityEngine;

namespace WWFlyers
{
    /// <summary>A brief flash of light where a shell burst, gone after 0.2s.
    ///
    /// It is a soft disc drawn twice - a warm one, then a smaller near-white one - turned to
    /// face the camera, over an unshadowed point light while there are few enough of
    /// them.</summary>
    public class BurstFlash : MonoBehaviour
    {
        Light lt;
        Transform glow, core;
        Material gm, cm;
        float born;
        float peak;    // the light's intensity at the first frame, decayed after
        float size;
        const float Life = 0.2f;
        /// <summary>Live flash lights at once; no more than six are made.</summary>
        static int lights;

        static Texture2D disc;
        static Mesh quad;
        bool hasLight;

        /// <summary>A flash where the shell burst, bigger and brighter at night.</summary>
        public static void At(Vector3 pos)
        {
            var go = new GameObject("Flak Flash");
            go.transform.position = pos;
            var f = go.AddComponent<BurstFlash>();
            f.born = Time.time;
            f.size = Night.On ? 46f : 26f;
            // Two quads, one mesh and two materials.
            f.glow = f.Sprite(new Color(1f, 0.8f, 0.45f, 1f), out f.gm);
            f.core = f.Sprite(new Color(1f, 1f, 0.94f, 1f), out f.cm);
            // The slot count goes down in OnDestroy, and only for flashes that took a light.
            // Beyond six, a flash is just the two discs.
            if (lights < 6)
            {
                // At most six flash lights at once, so a heavy barrage cannot fill the sky
                // with lights.
                f.lt = go.AddComponent<Light>();
                f.lt.type = LightType.Point;
                f.lt.shadows = LightShadows.None;
                f.lt.color = new Color(1f, 0.93f, 0.78f);
                f.lt.range = Night.On ? 420f : 160f;
                f.peak = Night.On ? 11f : 3f;
                f.lt.intensity = f.peak;
                f.hasLight = true;
                lights++;
            }
            // Running Update once here sets scale, alpha and facing before the first render. At
            // t=0 that is full alpha at 0.45 of full size.
            f.Update();
            if (DemoDirector.Active) DemoDirector.FlashSeen(pos);
        }

        Transform Sprite(Color c, out Material m)
        {
            // The disc texture and quad mesh are built once and shared by every flash, so they are
            // never destroyed.
            if (disc == null)
            {
                disc = new Texture2D(64, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
                var pix = new Color32[64 * 64];
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // r is the distance from the texture centre scaled so the inscribed
                        // circle's edge is 1. Corners fall past 1 and get zero alpha.
                        float r = Mathf.Sqrt((x - 31.5f) * (x - 31.5f) + (y - 31.5f) * (y - 31.5f)) / 31.5f;
                        float a = Mathf.Clamp01(1f - r);
                        a = a * a * (3f - 2f * a);   // soft rim: no hard edge to read as a sticker
                        pix[y * 64 + x] = new Color(1f, 1f, 1f, a);
                    }
                disc.SetPixels32(pix);
                disc.Apply();
            }
            if (quad == null)
            {
                quad = new Mesh { name = "Flash Quad" };
                quad.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0),
                                        new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
                quad.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
                quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
                quad.RecalculateBounds();
            }
            // A child of the flash, each with its own material so both can fade on their own.
            var ball = new GameObject("Glow");
            ball.transform.SetParent(transform, false);
            ball.AddComponent<MeshFilter>().sharedMesh = quad;
            m = new Material(Shader.Find("Sprites/Default")) { mainTexture = disc, color = c };
            // Over the shell's smoke, which would otherwise hide it.
            m.renderQueue = 3200;
            var mr = ball.AddComponent<MeshRenderer>();
            mr.sharedMaterial = m;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return ball.transform;
        }

        void Update()
        {
            float t = (Time.time - born) / Life;
            if (t >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            // At t=0.5 (0.1s), u=0.25 and grow is about 0.84. The light is at a quarter of its
            // peak, the glow alpha is 0.225 and the core alpha is 0.35.
            float u = (1f - t) * (1f - t);                 // quadratic fade
            float grow = Mathf.Lerp(0.45f, 1f, Mathf.Sqrt(t));
            if (lt != null) lt.intensity = peak * u;
            var cam = Camera.main;
            if (cam != null)
            {
                glow.rotation = cam.transform.rotation;
                core.rotation = cam.transform.rotation;
            }
            glow.localScale = Vector3.one * size * grow;
            // The core is 0.45 of the glow. By day a full glow is 26 units wide and its core 11.7.
            core.localScale = Vector3.one * size * 0.45f * grow;
            var c = gm.color; c.a = u * 0.9f; gm.color = c;
            // The core stays fully opaque while u is at least 1/1.4, which lasts the first 0.031s
            // or so.
            c = cm.color; c.a = Mathf.Clamp01(u * 1.4f); cm.color = c;
        }

        void OnDestroy()
        {
            if (hasLight) lights--;
            // These materials are made per flash with new Material, and destroying the GameObject
            // does not free them.
            if (gm != null) Destroy(gm);
            if (cm != null) Destroy(cm);
        }
    }
}
