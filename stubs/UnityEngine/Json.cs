// Stand-in for UnityEngine's JsonUtility: public and [SerializeField] fields of [Serializable] types to JSON and back, by reflection.
using System;
using System.Collections;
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
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(stream, options))
            {
                WriteObject(writer, obj, obj.GetType());
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        /// <summary>
        /// Builds any type, UnityEngine.Object subclasses such as MonoBehaviour included, unlike
        /// Unity's JsonUtility.FromJson, which throws an ArgumentException for those types.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object obj = Activator.CreateInstance(type, true);
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return ReadObject(doc.RootElement, obj, type);
            }
        }

        // Fields that Unity's serializer writes: public or [SerializeField], not static, not [NonSerialized].
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Supported(f.FieldType))
                        yield return f;
        }

        static bool IsComposite(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
            && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface
            && (t.Namespace == null || !t.Namespace.StartsWith("System"))
            && (t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace == "UnityEngine");

        static Type ElementOf(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>
        /// Fields that refer to a UnityEngine.Object fail this test and are skipped, unlike Unity's
        /// JsonUtility, which writes such a reference as an object holding its instanceID.
        /// </summary>
        static bool Supported(Type t)
        {
            Type e = ElementOf(t);
            if (e != null) return ElementOf(e) == null && Supported(e);
            return t == typeof(bool) || t == typeof(int) || t == typeof(long) || t == typeof(float) || t == typeof(double)
                || t == typeof(short) || t == typeof(byte) || t == typeof(uint) || t == typeof(char) || t == typeof(string)
                || t.IsEnum || IsComposite(t);
        }

        static void WriteObject(Utf8JsonWriter w, object obj, Type type)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(type))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t)
        {
            Type e = ElementOf(t);
            if (e != null)
            {
                w.WriteStartArray();
                if (v != null) foreach (object item in (IEnumerable)v) WriteValue(w, item, e);
                w.WriteEndArray();
            }
            else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) WriteFloat(w, (float)v);
            else if (t == typeof(double))
            {
                double d = (double)v;
                if (double.IsFinite(d)) w.WriteNumberValue(d);
                else w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
            }
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            else WriteObject(w, v ?? Activator.CreateInstance(t, true), t);
        }

        static void WriteFloat(Utf8JsonWriter w, float f)
        {
            if (float.IsFinite(f)) w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture));
            else w.WriteStringValue(f.ToString(CultureInfo.InvariantCulture));
        }

        static object ReadObject(JsonElement el, object obj, Type type)
        {
            if (el.ValueKind != JsonValueKind.Object) return obj;
            foreach (FieldInfo f in Fields(type))
                if (el.TryGetProperty(f.Name, out JsonElement value))
                    f.SetValue(obj, ReadValue(value, f.FieldType, f.GetValue(obj)));
            return obj;
        }

        static object ReadValue(JsonElement el, Type t, object current)
        {
            Type e = ElementOf(t);
            if (e != null)
            {
                var items = new List<object>();
                if (el.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in el.EnumerateArray()) items.Add(ReadValue(item, e, null));
                if (t.IsArray)
                {
                    Array arr = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in items) list.Add(item);
                return list;
            }
            if (t == typeof(string)) return el.ValueKind == JsonValueKind.String ? el.GetString() : current ?? "";
            if (t == typeof(bool)) return el.ValueKind == JsonValueKind.True || el.ValueKind == JsonValueKind.False ? el.GetBoolean() : current ?? false;
            if (t == typeof(float)) return el.ValueKind == JsonValueKind.Number ? el.GetSingle() : (float)Number(el);
            if (t == typeof(double)) return Number(el);
            if (t.IsEnum) return Enum.ToObject(t, (long)Number(el));
            if (t.IsPrimitive) return Convert.ChangeType(el.ValueKind == JsonValueKind.Number && el.TryGetInt64(out long l) ? l : (long)Number(el), t, CultureInfo.InvariantCulture);
            object obj = current ?? Activator.CreateInstance(t, true);
            return ReadObject(el, obj, t);
        }

        static double Number(JsonElement el)
        {
            if (el.ValueKind == JsonValueKind.Number) return el.GetDouble();
            if (el.ValueKind == JsonValueKind.String && double.TryParse(el.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            return 0d;
        }
    }
}
