// Part of the Unity engine stand-in: UnityEngine.JsonUtility, with Unity's serialization rules.
// Fields only (public or [SerializeField], not static, const, readonly or [NonSerialized]); a field in a
// derived class hides a base field of the same name; a key missing from the JSON, or holding a value of
// the wrong JSON type, leaves the field as it was; nested [Serializable] objects always exist; enums are
// numbers; a null string is written as "", a null array or list as [], a null nested object as its defaults.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Unity stops nesting serializable objects at this depth (a class may hold its own type).
        const int MaxDepth = 10;

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options))
                    WriteObject(writer, obj, 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // The type read may be a plain class without [Serializable], as Unity reads one; its
            // fields' classes may not.
            if (!(IsSerializableObject(type) || type.IsClass && !type.IsAbstract && !type.IsArray && !type.IsGenericType && !IsPrimitive(type) && !typeof(Delegate).IsAssignableFrom(type) && (type.Namespace == null || !type.Namespace.StartsWith("System"))) || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            // A null or empty document throws here; Unity's FromJson returns null for it before
            // checking anything else.
            if (string.IsNullOrEmpty(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                object result = Create(type);
                ReadObject(doc.RootElement, result, 0);
                return result;
            }
        }

        // ---- which fields and types are serialized

        static readonly ConcurrentDictionary<Type, List<FieldInfo>> fieldsByType = new ConcurrentDictionary<Type, List<FieldInfo>>();

        static List<FieldInfo> Fields(Type type) { return fieldsByType.GetOrAdd(type, FindFields); }

        static List<FieldInfo> FindFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            var fields = new List<FieldInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!IsSerializableValue(f.FieldType)) continue;
                    fields.RemoveAll(g => g.Name == f.Name);
                    fields.Add(f);
                }
            return fields;
        }

        static bool IsPrimitive(Type t)
        {
            return t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr) || t == typeof(string) || t.IsEnum;
        }

        // A [Serializable] class or struct of the game's, or one of the engine's own structs (Vector2, Color...).
        static bool IsSerializableObject(Type t)
        {
            if (IsPrimitive(t) || t.IsArray || t.IsInterface || t.IsAbstract || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System."))) return false;
            if (t.IsDefined(typeof(SerializableAttribute), false)) return true;
            return t.IsValueType && t.Assembly == typeof(JsonUtility).Assembly;
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool IsSerializableValue(Type t)
        {
            var element = ElementType(t);
            if (element != null) return ElementType(element) == null && (IsPrimitive(element) || IsSerializableObject(element));
            return IsPrimitive(t) || IsSerializableObject(t);
        }

        static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        // Nested serializable objects never stay null.
        static void FillNested(object obj, int depth)
        {
            if (depth >= MaxDepth) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (!IsSerializableObject(f.FieldType)) continue;
                var value = f.GetValue(obj) ?? Create(f.FieldType);
                FillNested(value, depth + 1);
                f.SetValue(obj, value);
            }
        }

        // ---- writing

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                if (IsSerializableObject(f.FieldType) && depth + 1 >= MaxDepth) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj), depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type type, object value, int depth)
        {
            var element = ElementType(type);
            if (element != null)
            {
                w.WriteStartArray();
                if (value != null)
                    foreach (var item in (IEnumerable)value) WriteValue(w, element, item, depth);
                w.WriteEndArray();
            }
            else if (type == typeof(string)) w.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) w.WriteBooleanValue((bool)value);
            else if (type.IsEnum) w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (type == typeof(float)) WriteReal(w, ((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double)) WriteReal(w, ((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(char)) w.WriteNumberValue((char)value);
            else if (type == typeof(ulong)) w.WriteNumberValue((ulong)value);
            else if (type.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else WriteObject(w, value ?? Create(type), depth);
        }

        static void WriteReal(Utf8JsonWriter w, string text)
        {
            // NaN and infinities are not JSON numbers; they are written as strings.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && double.IsFinite(d)) w.WriteRawValue(text);
            else w.WriteStringValue(text);
        }

        // ---- reading

        static void ReadObject(JsonElement json, object obj, int depth)
        {
            var fields = Fields(obj.GetType());
            foreach (var property in json.EnumerateObject())
            {
                var f = fields.Find(x => x.Name == property.Name);
                if (f == null) continue;
                if (TryRead(property.Value, f.FieldType, f.GetValue(obj), depth + 1, out var value)) f.SetValue(obj, value);
            }
            FillNested(obj, depth);
        }

        // False when the JSON value does not fit the type: the field keeps its value.
        static bool TryRead(JsonElement json, Type type, object current, int depth, out object value)
        {
            value = null;
            var element = ElementType(type);
            if (element != null)
            {
                if (json.ValueKind != JsonValueKind.Array) return false;
                var items = new List<object>();
                foreach (var item in json.EnumerateArray())
                    items.Add(TryRead(item, element, null, depth, out var v) ? v : Default(element, depth));
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    value = array;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in items) list.Add(item);
                    value = list;
                }
                return true;
            }
            if (IsSerializableObject(type))
            {
                if (json.ValueKind != JsonValueKind.Object || depth >= MaxDepth) return false;
                value = current ?? Create(type);
                ReadObject(json, value, depth);
                return true;
            }
            switch (json.ValueKind)
            {
                case JsonValueKind.String:
                    if (type != typeof(string)) return false;
                    value = json.GetString();
                    return true;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    if (type != typeof(bool)) return false;
                    value = json.GetBoolean();
                    return true;
                case JsonValueKind.Number:
                    return TryReadNumber(json, type, out value);
                default:
                    return false;
            }
        }

        static bool TryReadNumber(JsonElement json, Type type, out object value)
        {
            value = null;
            if (type == typeof(string) || type == typeof(bool)) return false;
            try
            {
                if (type == typeof(float)) value = json.GetSingle();
                else if (type == typeof(double)) value = json.GetDouble();
                else if (type == typeof(ulong)) value = json.TryGetUInt64(out var u) ? u : (ulong)json.GetDouble();
                else
                {
                    long l = json.TryGetInt64(out var n) ? n : (long)json.GetDouble();
                    var target = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                    object number = target == typeof(char) ? (object)(char)l : Convert.ChangeType(l, target, CultureInfo.InvariantCulture);
                    value = type.IsEnum ? Enum.ToObject(type, number) : number;
                }
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return false;
            }
        }

        static object Default(Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (IsSerializableObject(type))
            {
                var obj = Create(type);
                FillNested(obj, depth);
                return obj;
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
