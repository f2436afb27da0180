// Stand-in for Unity's Mesh, MeshFilter, Renderer, MeshRenderer, Material and Shader: data kept, nothing drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Mesh keeps a single index list and a single UV channel, and Renderer copies its materials
    /// for itself the first time materials or material is read on it.
    /// </summary>
    public enum AmbientMode { Skybox, Trilight }
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShadowCastingMode { Off, On, ShadowsOnly }
}

namespace UnityEngine
{
    public partial class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        int[] tris = new int[0];
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        /// <summary>
        /// This is always true here, while Unity gives false for a mesh whose Read/Write setting is
        /// off.
        /// </summary>
        public bool isReadable => true;
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])(value ?? new Color[0]).Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])(value ?? new int[0]).Clone(); }
        public void SetVertices(List<Vector3> v) { verts = v.ToArray(); RecalculateBounds(); }
        public void SetNormals(List<Vector3> n) => norms = n.ToArray();
        /// <summary>
        /// UVs for channels other than 0 are dropped in this stub, while Unity stores several UV
        /// channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uvs = u.ToArray(); }
        public void SetColors(List<Color> c) => cols = c.ToArray();
        public void SetColors(List<Color32> c) { cols = new Color[c.Count]; for (int i = 0; i < c.Count; i++) cols[i] = new Color(c[i].r / 255f, c[i].g / 255f, c[i].b / 255f, c[i].a / 255f); }
        /// <summary>
        /// submesh is ignored, so each call replaces the one index list; Unity keeps a separate
        /// list for each submesh.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => tris = t.ToArray();
        public void SetTriangles(int[] t, int submesh) => tris = (int[])t.Clone();
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
                var f = Vector3.Cross(b - a, c - a);
                n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
    }

    public partial class MeshFilter : Component
    {
        Mesh m;
        public Mesh sharedMesh { get => m; set => m = value; }
    }

    public partial class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool on = true;
        public bool enabled { get => on; set => on = value; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { var m = new Material[System.Math.Max(1, mats.Length)]; mats.CopyTo(m, 0); m[0] = value; mats = m; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])(value ?? new Material[0]).Clone(); }
        int owner;   // id of the renderer whose material instances mats holds (clones start with the template's)
        public Material[] materials
        {
            get { if (owner != GetInstanceID()) { var m = new Material[mats.Length]; for (int i = 0; i < m.Length; i++) m[i] = mats[i] != null ? new Material(mats[i]) : null; mats = m; owner = GetInstanceID(); } return sharedMaterials; }
            set { sharedMaterials = value; owner = GetInstanceID(); }
        }
        public Material material { get { var m = materials; return m.Length > 0 ? m[0] : null; } set { sharedMaterial = value; owner = GetInstanceID(); } }
        protected virtual Bounds LocalBounds() { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default; }
        public Bounds bounds => Geo.WorldBox(transform, LocalBounds());
    }

    public partial class MeshRenderer : Renderer { }

    public partial class Shader : Object
    {
        public bool isSupported => true;
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        /// <summary>
        /// An unknown name gives a new Shader here instead of the null that Unity returns.
        /// </summary>
        public static Shader Find(string name) => found.TryGetValue(name, out var s) && s ? s : found[name] = new Shader { name = name };
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Material(Shader s) { shader = s; name = s != null ? s.name : ""; }
        public Material(Material src) { shader = src.shader; name = src.name; renderQueue = src.renderQueue; props = new Dictionary<string, object>(src.props); keywords = new HashSet<string>(src.keywords); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// This is true for any name here, while Unity gives false for a property the shader does
        /// not declare.
        /// </summary>
        public bool HasProperty(string n) => true;
        public void SetColor(string n, Color c) => props[n] = c;
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string n, float f) => props[n] = f;
        public void SetTexture(string n, Texture t) => props[n] = t;
        public Texture GetTexture(string n) => props.TryGetValue(n, out var v) ? v as Texture : null;
        public void DisableKeyword(string k) => keywords.Remove(k);
    }
}
