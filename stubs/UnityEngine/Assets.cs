// Part of the stand-in for the Unity engine: Resources, TextAsset, ScriptableObject, SpriteAtlas, PlayerPrefs, JsonUtility, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly List<(string Path, Object Asset)> _assets = new List<(string, Object)>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var (assetPath, asset) in _assets)
            {
                if (assetPath == path && asset && systemTypeInstance.IsInstanceOfType(asset))
                {
                    return asset;
                }
            }

            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            // Only a .json file under Resources beside the program is found on disk, and only as a
            // TextAsset, and each call builds a new TextAsset. Unity finds any supported file type
            // and returns the same loaded asset on later calls.
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && File.Exists(file))
            {
                return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }

            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = path.TrimEnd('/');
            var result = new List<T>();
            foreach (var (assetPath, asset) in _assets)
            {
                var slash = assetPath.LastIndexOf('/');
                if ((slash < 0 ? "" : assetPath.Substring(0, slash)) == folder && asset is T found && found)
                {
                    result.Add(found);
                }
            }

            return result.ToArray();
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// The instance is only constructed and neither Awake nor OnEnable runs, where Unity's
        /// CreateInstance calls both.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        internal override Object CloneAsset()
        {
            var copy = CreateInstance(GetType());
            EngineHost.CopyFields(this, copy, new Dictionary<Object, Object>());
            // The copy keeps the same name, where Unity's Instantiate adds (Clone) to it.
            copy.name = name;
            return copy;
        }
    }

    public static class PlayerPrefs
    {
        internal static JsonObject _values;
        private static string _file;

        private static JsonObject Values
        {
            get
            {
                if (_values == null)
                {
                    _file = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
                    _file = string.IsNullOrEmpty(_file) ? "playerprefs.json" : _file;
                    var text = File.Exists(_file) ? File.ReadAllText(_file) : "";
                    _values = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text).AsObject();
                }

                return _values;
            }
        }

        private static T Get<T>(string key, T defaultValue) =>
            Values[key] is JsonValue value && value.TryGetValue(out T result) ? result : defaultValue;

        private static void Set(string key, JsonNode value)
        {
            Values[key] = value;
            // Every Set rewrites the whole file at once, where Unity keeps changes in memory until
            // Save is called or the application quits.
            Save();
        }

        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, JsonValue.Create(value ?? ""));
        public static void SetInt(string key, int value) => Set(key, JsonValue.Create(value));

        public static void Save()
        {
            var text = Values.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            File.WriteAllText(_file, text);
        }
    }

    public static class JsonUtility
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }

            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                WriteObject(writer, obj, 0);
            }

            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            var obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            Overwrite(Parse(json), obj);
            return obj;
        }

        private static JsonElement Parse(string json)
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }

            return document.RootElement.Clone();
        }

        private static bool IsSerializableClass(Type type) =>
            type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly &&
            !typeof(Delegate).IsAssignableFrom(type) && !type.IsAbstract;

        private static Type ElementType(Type type) =>
            type.IsArray && type.GetArrayRank() == 1 ? type.GetElementType()
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;

        private static bool IsSerializable(Type type, bool allowList = true)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }

            var element = ElementType(type);
            if (element != null)
            {
                return allowList && IsSerializable(element, false);
            }

            return type.IsValueType && type.Assembly == typeof(Object).Assembly || IsSerializableClass(type);
        }

        // Public or [SerializeField] instance fields of a serializable type, also private ones of base classes.
        private static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out var fields))
            {
                return fields;
            }

            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                chain.Insert(0, t);
            }

            if (chain.Count == 0)
            {
                chain.Add(type);
            }

            var list = new List<FieldInfo>();
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(InstanceMembers))
                {
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }

            return _fields[type] = list.ToArray();
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), f.FieldType, depth);
            }

            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            var element = ElementType(type);
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (type.IsEnum || type.IsPrimitive && type != typeof(float) && type != typeof(double) && type != typeof(char))
            {
                writer.WriteRawValue(Convert.ToString(Convert.ChangeType(value, type.IsEnum ? Enum.GetUnderlyingType(type) : type), CultureInfo.InvariantCulture));
            }
            else if (type == typeof(float))
            {
                writer.WriteNumberValue((float)value);
            }
            else if (type == typeof(double))
            {
                writer.WriteNumberValue((double)value);
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            else if (element != null)
            {
                writer.WriteStartArray();
                foreach (var item in (IEnumerable)value ?? new object[0])
                {
                    WriteValue(writer, item, element, depth);
                }

                writer.WriteEndArray();
            }
            else if (depth < 10)
            {
                WriteObject(writer, value ?? Activator.CreateInstance(type, true), depth + 1);
            }
            else
            {
                writer.WriteNullValue();
            }
        }

        private static void Overwrite(JsonElement json, object target)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (json.TryGetProperty(f.Name, out var value))
                {
                    f.SetValue(target, Read(value, f.FieldType, f.GetValue(target)));
                }
            }
        }

        private static object Read(JsonElement json, Type type, object existing)
        {
            var element = ElementType(type);
            switch (json.ValueKind)
            {
                case JsonValueKind.String when type == typeof(string):
                    return json.GetString();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return type == typeof(bool) ? json.GetBoolean() : existing;
                case JsonValueKind.Number when type.IsEnum:
                    return Enum.ToObject(type, json.GetInt64());
                case JsonValueKind.Number when type.IsPrimitive:
                    return Convert.ChangeType(json.TryGetInt64(out var whole) ? whole : json.GetDouble(), type, CultureInfo.InvariantCulture);
                case JsonValueKind.Array when element != null:
                    var items = new List<object>();
                    foreach (var item in json.EnumerateArray())
                    {
                        items.Add(Read(item, element, element.IsValueType ? Activator.CreateInstance(element) : null));
                    }

                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(element, items.Count);
                        for (var i = 0; i < items.Count; i++)
                        {
                            array.SetValue(items[i], i);
                        }

                        return array;
                    }

                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in items)
                    {
                        list.Add(item);
                    }

                    return list;
                case JsonValueKind.Object when !typeof(Object).IsAssignableFrom(type) && element == null && type != typeof(string) && !type.IsPrimitive:
                    var obj = existing ?? Activator.CreateInstance(type, true);
                    Overwrite(json, obj);
                    return obj;
                default:
                    return existing;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal readonly List<Sprite> _sprites = new List<Sprite>();

        // A copy of the packed sprite of that name, as Unity returns a clone.
        public Sprite GetSprite(string name)
        {
            var sprite = _sprites.Find(s => s && s.name == name);
            return sprite ? (Sprite)sprite.CloneAsset() : null;
        }
    }
}
