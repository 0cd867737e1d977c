// Stand-in for the engine's serializer, as Instantiate and JsonUtility use it: a field is serialized
// when it is public or [SerializeField], not static, readonly or [NonSerialized], and of a type the
// engine serializes (values, strings, enums, engine objects, arrays and lists of them, [Serializable]
// classes and structs of the game or of the stand-ins). Clones get serialized fields copied: values as
// they are, arrays, lists and [Serializable] classes deep-copied, references to objects inside the
// cloned hierarchy pointed at the clones, others kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
    internal static class SerializedFields {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static FieldInfo[] Fields(Type type) {
            if (cache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) continue;
                    // Unity lets a [SerializeReference] field hold null, an interface or abstract
                    // type, or an instance shared with other fields. Here such a field passes only
                    // the same type checks as [SerializeField], and FillDefaults and cloning then
                    // fill and deep-copy it like one.
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null) continue;
                    if (!IsSerializable(f.FieldType, f.DeclaringType.Assembly == stubs)) continue;
                    list.Add(f);
                }
            }
            return cache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t, bool inStubs) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return inStubs;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType(), inStubs);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0], inStubs);
            if (t.Assembly == typeof(object).Assembly || t.Namespace?.StartsWith("System") == true) return false;
            if (t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface;
        }

        static bool IsElement(Type t, bool inStubs) =>
            !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(t, inStubs);

        internal static void CopySerialized(object src, object dst, Dictionary<Object, Object> map, int depth = 0) {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.GetValue(dst), map, depth));
        }

        static object CopyValue(object v, object existing, Dictionary<Object, Object> map, int depth) {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (depth > 10) return null;
            if (v is Array a) {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), null, map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(CopyValue(e, null, map, depth + 1));
                return list;
            }
            if (t.IsValueType) {
                object box = v;
                CopySerialized(v, box, map, depth + 1);
                return box;
            }
            var target = existing != null && existing.GetType() == t && !ReferenceEquals(existing, v) ? existing : Create(t);
            CopySerialized(v, target, map, depth + 1);
            return target;
        }

        /// <summary>A new instance as the serializer makes one: the parameterless constructor, or one whose parameters all have defaults.</summary>
        internal static object Create(Type t) {
            foreach (var c in t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length)) {
                var ps = c.GetParameters();
                if (ps.All(p => p.HasDefaultValue))
                    return c.Invoke(ps.Select(p => p.DefaultValue ?? (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)).ToArray());
            }
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>The engine never leaves a serialized string, array, list or [Serializable] class null: it fills
        /// empty ones, at every depth, in a new object and in one read from JSON.</summary>
        internal static void FillDefaults(object obj, int depth = 0) {
            if (obj == null || depth > 7) return;
            foreach (var f in Fields(obj.GetType())) {
                var t = f.FieldType;
                if (t.IsPrimitive || t.IsEnum || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) continue;
                var value = f.GetValue(obj);
                if (value == null)
                    value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Create(t);
                if (value is IList list) {
                    foreach (var e in list)
                        if (e != null && !e.GetType().IsValueType && !(e is string) && !(e is Object)) FillDefaults(e, depth + 1);
                } else if (!(value is string)) {
                    FillDefaults(value, depth + 1);
                }
                f.SetValue(obj, value);
            }
        }

        /// <summary>JsonUtility's view of a type: its serialized fields, engine object references left out.</summary>
        internal sealed class Resolver : DefaultContractResolver {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Fields(objectType).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType) {
                var c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null) c.DefaultCreator = () => Create(objectType);
                return c;
            }
        }
    }

    public static partial class JsonUtility {
        /// <summary>The engine writes a byte array as a list of numbers, not as Base64.</summary>
        sealed class BytesAsNumbers : JsonConverter<byte[]> {
            public override void WriteJson(JsonWriter writer, byte[] value, JsonSerializer serializer) =>
                serializer.Serialize(writer, value.Select(b => (int)b).ToArray());
            public override byte[] ReadJson(JsonReader reader, Type objectType, byte[] existing, bool hasExisting, JsonSerializer serializer) =>
                reader.TokenType == JsonToken.Null ? null : serializer.Deserialize<int[]>(reader).Select(i => (byte)i).ToArray();
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
            Converters = { new BytesAsNumbers() },
            ContractResolver = new SerializedFields.Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type) {
            // Unity's FromJson rejects types derived from UnityEngine.Object, ScriptableObject
            // included, and leaves those to FromJsonOverwrite. This stub instead creates the
            // instance, which runs Awake and OnEnable, and then overwrites it from the JSON.
            if (typeof(ScriptableObject).IsAssignableFrom(type)) {
                var so = ScriptableObject.CreateInstance(type);
                FromJsonOverwrite(json, so);
                return so;
            }
            var result = JsonConvert.DeserializeObject(json, type, settings);
            SerializedFields.FillDefaults(result);
            return result;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            SerializedFields.FillDefaults(objectToOverwrite);
        }
    }
}
