// Stand-in for UnityEngine.JsonUtility: JSON of the fields the engine serializes (public, or [SerializeField];
// not static, readonly or [NonSerialized]): numbers, bools, strings, enums (as numbers), arrays and List<T>,
// nested [Serializable] classes and structs. Properties and dictionaries are left out; a null object field is
// written as an empty object, a null string as "", a null list as []; an engine object as {"instanceID": n}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
            foreach (var type in chain)
                foreach (var f in type.GetFields(All | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || f.Name.Contains("k__BackingField") && !Serialized(f)) continue;
                    if ((f.IsPublic || Serialized(f)) && Supported(f.FieldType)) yield return f;
                }
        }
        private static bool Serialized(FieldInfo f) { return f.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeFieldAttribute" || a.GetType().Name == "SerializeField"); }
        private static Type Element(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }
        /// <summary>
        /// decimal and enums of any size count as plain here. Unity's serializer leaves out decimal
        /// fields and enums wider than 32 bits.
        /// </summary>
        private static bool Plain(Type t) { return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal); }
        private static bool Supported(Type t)
        {
            var e = Element(t);
            if (e != null) return Element(e) == null && Supported(e);
            if (Plain(t) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }
        private static void WriteObject(Utf8JsonWriter w, object obj)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj));
            }
            w.WriteEndObject();
        }
        private static void WriteValue(Utf8JsonWriter w, Type t, object v)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t == typeof(char)) { w.WriteNumberValue((char)v); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (t == typeof(float)) { w.WriteRawValue(((float)v).ToString("R", CultureInfo.InvariantCulture).Replace("Infinity", "1e400").Replace("NaN", "0")); return; }
            if (t == typeof(double)) { w.WriteRawValue(((double)v).ToString("R", CultureInfo.InvariantCulture).Replace("Infinity", "1e400").Replace("NaN", "0")); return; }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t == typeof(decimal)) { w.WriteNumberValue((decimal)v); return; }
            if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            var e = Element(t);
            if (e != null)
            {
                w.WriteStartArray();
                if (v != null) foreach (var x in (IEnumerable)v) WriteValue(w, e, x);
                w.WriteEndArray();
                return;
            }
            // A null class-typed field is written as a fresh default instance. This nests with no
            // depth limit, so a class holding a field of its own type recurses without end here.
            // Unity's serializer stops at ten levels.
            WriteObject(w, v ?? Create(t));
        }
        // A class without a parameterless constructor is made without running one, as Unity's serializer does.
        private static object Create(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object o = Create(type);
            using (var doc = Parse(json)) o = ReadObject(doc.RootElement, o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            using (var doc = Parse(json)) ReadObject(doc.RootElement, objectToOverwrite);
        }
        private static JsonDocument Parse(string json)
        {
            JsonDocument doc;
            // As the engine's native reader, the text ends at its first NUL (decrypted text keeps its zero padding).
            if (json.IndexOf('\0') is int end and >= 0) json = json.Substring(0, end);
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            if (doc.RootElement.ValueKind != JsonValueKind.Object) { doc.Dispose(); throw new ArgumentException("JSON must represent an object type."); }
            return doc;
        }
        private static object ReadObject(JsonElement e, object target)
        {
            if (e.ValueKind != JsonValueKind.Object) return target;
            foreach (var f in Fields(target.GetType()))
            {
                if (!e.TryGetProperty(f.Name, out var v)) continue;
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                if (ReadValue(v, f.FieldType, f.GetValue(target), out object r)) f.SetValue(target, r);
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }
        private static bool ReadValue(JsonElement v, Type t, object current, out object result)
        {
            result = null;
            try
            {
                if (t == typeof(string))
                {
                    if (v.ValueKind == JsonValueKind.String) result = v.GetString();
                    else if (v.ValueKind == JsonValueKind.Number || v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) result = v.GetRawText();
                    else return false;
                    return true;
                }
                if (t == typeof(bool))
                {
                    if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) { result = v.GetBoolean(); return true; }
                    if (v.ValueKind == JsonValueKind.Number) { result = v.GetDouble() != 0; return true; }
                    return false;
                }
                if (t.IsPrimitive || t.IsEnum || t == typeof(decimal))
                {
                    string s = v.ValueKind == JsonValueKind.Number ? v.GetRawText() : v.ValueKind == JsonValueKind.String ? v.GetString() : null;
                    if (s == null) return false;
                    var nt = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                    object n = nt == typeof(float) || nt == typeof(double) || nt == typeof(decimal)
                        ? Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), nt, CultureInfo.InvariantCulture)
                        : Convert.ChangeType(decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture), nt, CultureInfo.InvariantCulture);
                    result = t.IsEnum ? Enum.ToObject(t, n) : n;
                    return true;
                }
            }
            catch (FormatException) { return false; }
            catch (OverflowException) { return false; }
            var e = Element(t);
            if (e != null)
            {
                if (v.ValueKind != JsonValueKind.Array) return false;
                var items = new List<object>();
                foreach (var x in v.EnumerateArray())
                    items.Add(ReadValue(x, e, null, out object r) ? r : (e.IsValueType ? Activator.CreateInstance(e) : null));
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    result = a;
                }
                else
                {
                    var l = (IList)Activator.CreateInstance(t);
                    foreach (var x in items) l.Add(x);
                    result = l;
                }
                return true;
            }
            if (v.ValueKind != JsonValueKind.Object) return false;
            result = ReadObject(v, current ?? Create(t));
            return true;
        }
    }
}
