// Stand-in for Unity's Camera (perspective projection, Camera.main) and ScreenCapture (writes a blank PNG of the screen's size).
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Camera.main searches every camera constructed so far, after dropping destroyed ones, for the
    /// first enabled camera tagged MainCamera; the viewport projection takes fieldOfView as the
    /// vertical angle and the aspect from the target texture, or from the screen when there is
    /// none.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public partial class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        public Camera() { all.Add(this); }
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                return all.Find(c => c.gameObject != null && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");
            }
        }
        float[] cull = new float[32];
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public RenderTexture targetTexture { get; set; }
        public float[] layerCullDistances { get => (float[])cull.Clone(); set { cull = new float[32]; System.Array.Copy(value, cull, System.Math.Min(32, value.Length)); } }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // x, y in [0,1] from the bottom-left; z = distance along the camera's forward.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((l.x * f / aspect / l.z + 1f) * 0.5f, (l.y * f / l.z + 1f) * 0.5f, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public static partial class ScreenCapture
    {
        /// <summary>
        /// Unity saves the rendered frame once the frame has ended; this stub writes the file at
        /// once, with every pixel black, at the screen's size clamped to at least 1 by 1.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            int w = System.Math.Max(1, Screen.width), h = System.Math.Max(1, Screen.height);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[w * 3 + 1];
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            var ihdr = new byte[13];
            Be(ihdr, 0, (uint)w); Be(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 2;
            var dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(dir);
            using var fs = File.Create(filename);
            fs.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(fs, "IHDR", ihdr); Chunk(fs, "IDAT", raw.ToArray()); Chunk(fs, "IEND", new byte[0]);
        }
        static void Be(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8]; Be(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFF;
            void Add(byte[] b, int from) { for (int i = from; i < b.Length; i++) { crc ^= b[i]; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1)); } }
            Add(head, 4); Add(data, 0);
            var tail = new byte[4]; Be(tail, 0, ~crc);
            s.Write(head); s.Write(data); s.Write(tail);
        }
    }
}
