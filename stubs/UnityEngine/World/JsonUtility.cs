// Stand-in for Unity's JsonUtility: Unity's field rules (public or [SerializeField], no properties or dictionaries) on System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        static JsonSerializerOptions Opts(bool pretty) => new JsonSerializerOptions
        {
            IncludeFields = true, WriteIndented = pretty, IndentSize = 4, AllowTrailingCommas = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { Unityish } },
        };
        static readonly JsonSerializerOptions plain = Opts(false), pretty = Opts(true);

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(JsonUtility).Assembly && t.IsValueType;
        }
        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            var stack = new List<Type>();
            for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) stack.Insert(0, b);
            foreach (var b in stack)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        yield return f;
        }

        static void Unityish(JsonTypeInfo ti)
        {
            if (ti.Kind != JsonTypeInfoKind.Object) return;
            var t = ti.Type;
            ti.Properties.Clear();
            foreach (var f in Fields(t))
            {
                var fi = f;
                var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
                p.Get = o => fi.GetValue(o) ?? Blank(fi.FieldType);   // Unity writes no nulls
                p.Set = (o, v) => fi.SetValue(o, v);
                ti.Properties.Add(p);
            }
            if (!t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                ti.CreateObject = () => Activator.CreateInstance(t, true);
        }

        static object Blank(Type t) => t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t, true);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsArray || obj is IList) throw new ArgumentException("JSON must represent an object type.");
            return JsonSerializer.Serialize(obj, t, prettyPrint ? pretty : plain);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                return doc.RootElement.Deserialize(type, plain);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
