// Stand-in for Unity's textures, line/trail renderers, lights and RenderSettings: values kept, nothing drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Textures keep their pixels in a plain array that no method here returns, and Apply and
    /// Release do nothing because no GPU copy exists.
    /// </summary>
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { ARGB32 }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D : Texture
    {
        Color[] px;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            px = new Color[width * height];
            for (int i = 0; i < px.Length; i++) px[i] = Color.white;
        }
        static Texture2D white;
        public static Texture2D whiteTexture => white ? white : white = new Texture2D(4, 4) { name = "UnityWhite" };
        /// <summary>
        /// Coordinates outside the texture are dropped in this stub, while Unity clamps or repeats
        /// them according to wrapMode.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) px[y * width + x] = c; }
        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < px.Length && i < colors.Length; i++)
                px[i] = new Color(colors[i].r / 255f, colors[i].g / 255f, colors[i].b / 255f, colors[i].a / 255f);
        }
        /// <summary>
        /// This does nothing here; Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public partial class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        public void Release() { }
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] pts = new Vector3[0];
        public int positionCount { get => pts.Length; set => System.Array.Resize(ref pts, value); }
        public void SetPosition(int index, Vector3 position) => pts[index] = position;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
    }

    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public static partial class RenderSettings
    {
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f);
        public static AmbientMode ambientMode { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f);
        public static Light sun { get; set; }
    }
}
