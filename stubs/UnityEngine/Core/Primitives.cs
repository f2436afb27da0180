// Stand-in for Unity's GameObject.CreatePrimitive: built-in meshes (shared) with a renderer and a collider of the primitive's size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();
        static Material defaultMaterial;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            if (!meshes.TryGetValue(type, out var mesh)) meshes[type] = mesh = BuildMesh(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = defaultMaterial ??= new Material(Shader.Find("Standard")) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>().radius = 0.5f; break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: var c = go.AddComponent<CapsuleCollider>(); c.radius = 0.5f; c.height = 2f; c.direction = 1; break;
                // Plane and Quad get a flat BoxCollider here, where Unity gives them a
                // MeshCollider.
                case PrimitiveType.Plane: go.AddComponent<BoxCollider>().size = new Vector3(10f, 0f, 10f); break;
                case PrimitiveType.Quad: go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f); break;
                default: go.AddComponent<BoxCollider>().size = Vector3.one; break;
            }
            return go;
        }

        static Mesh BuildMesh(PrimitiveType type)
        {
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var tri = new List<int>();
            if (type == PrimitiveType.Cube)
            {
                Vector3[] n = { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.right, Vector3.left };
                foreach (var f in n)
                {
                    Vector3 a = f.y != 0 ? Vector3.right : Vector3.up, b = Vector3.Cross(f, a);
                    int o = v.Count;
                    for (int i = 0; i < 4; i++)
                    {
                        float s = i % 2 == 0 ? -0.5f : 0.5f, t = i < 2 ? -0.5f : 0.5f;
                        v.Add(f * 0.5f + a * s + b * t); uv.Add(new Vector2(s + 0.5f, t + 0.5f));
                    }
                    tri.AddRange(new[] { o, o + 2, o + 1, o + 1, o + 2, o + 3 });
                }
            }
            else if (type == PrimitiveType.Quad || type == PrimitiveType.Plane)
            {
                float k = type == PrimitiveType.Quad ? 0.5f : 5f;
                for (int i = 0; i < 4; i++)
                {
                    float s = i % 2 == 0 ? -k : k, t = i < 2 ? -k : k;
                    v.Add(type == PrimitiveType.Quad ? new Vector3(s, t, 0f) : new Vector3(s, 0f, t)); uv.Add(new Vector2(s / k * 0.5f + 0.5f, t / k * 0.5f + 0.5f));
                }
                tri.AddRange(new[] { 0, 2, 1, 1, 2, 3 });
            }
            else
            {
                // surface of revolution around Y from a (radius, y) profile
                var prof = new List<Vector2>();
                const int rings = 8, seg = 16;
                // The cap rims share vertices with the sides, so RecalculateNormals smooths those
                // edges, where Unity's cylinder has flat caps with hard edges.
                if (type == PrimitiveType.Cylinder) prof.AddRange(new[] { new Vector2(0f, -1f), new Vector2(0.5f, -1f), new Vector2(0.5f, 1f), new Vector2(0f, 1f) });
                else
                    for (int i = 0; i <= rings; i++)
                    {
                        float a = MathF.PI * i / rings, y = -0.5f * MathF.Cos(a), cap = type == PrimitiveType.Capsule ? 0.5f : 0f;
                        if (cap > 0 && i == rings / 2) { prof.Add(new Vector2(0.5f, -cap)); prof.Add(new Vector2(0.5f, cap)); }
                        else prof.Add(new Vector2(0.5f * MathF.Sin(a), y + (i < rings / 2 ? -cap : cap)));
                    }
                for (int i = 0; i < prof.Count; i++)
                    for (int j = 0; j <= seg; j++)
                    {
                        float a = 2f * MathF.PI * j / seg;
                        v.Add(new Vector3(prof[i].x * MathF.Cos(a), prof[i].y, prof[i].x * MathF.Sin(a)));
                        uv.Add(new Vector2((float)j / seg, (float)i / (prof.Count - 1)));
                        if (i > 0 && j < seg) { int p = (i - 1) * (seg + 1) + j, q = p + seg + 1; tri.AddRange(new[] { p, q, p + 1, p + 1, q, q + 1 }); }
                    }
            }
            var m = new Mesh { name = type.ToString() };
            m.vertices = v.ToArray(); m.uv = uv.ToArray(); m.triangles = tri.ToArray();
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }
    }
}
