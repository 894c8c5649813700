// Stand-in for UnityEngine's Resources, TextAsset, ScriptableObject and PlayerPrefs: assets and preferences kept in plain files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public class ScriptableObject : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    // Files under Resources/ beside the program: TextAsset from .csv/.txt/.bytes/.json/.xml, a ScriptableObject from .json
    // (its fields by name; an Object-typed field names another resource path), any other Object type a named placeholder.
    public static class Resources
    {
        private static readonly string[] __textExtensions = { ".csv", ".txt", ".bytes", ".json", ".xml" };
        private static readonly Dictionary<(string, Type), Object> __cache = new Dictionary<(string, Type), Object>();
        private static readonly string __root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            string full = Path.Combine(__root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem && Accepts(type, f));
            return file == null ? null : LoadFile(file, type);
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(__root, path.Replace('\\', '/'));
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Where(f => Accepts(type, f)).Select(f => LoadFile(f, type)).Where(o => o != null).ToArray();
        }

        internal static void ClearCache() => __cache.Clear();

        private static bool Accepts(Type type, string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (type == typeof(TextAsset)) return __textExtensions.Contains(ext);
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ext == ".json";
            return !__textExtensions.Contains(ext);
        }

        private static Object LoadFile(string file, Type type)
        {
            var key = (Path.GetFullPath(file), type);
            if (__cache.TryGetValue(key, out Object cached) && cached) return cached;
            Object asset;
            if (type == typeof(TextAsset))
                asset = new TextAsset(File.ReadAllText(file));
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
                if (doc.RootElement.TryGetProperty("$type", out JsonElement typeName))
                    type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName.GetString())).FirstOrDefault(t => t != null) ?? type;
                asset = (Object)JsonToValue(doc.RootElement, type);
            }
            else
                asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(file);
            if (asset is ScriptableObject) EngineLoop.Send(asset, "Awake");
            __cache[key] = asset;
            return asset;
        }

        private static object JsonToValue(JsonElement json, Type type)
        {
            if (json.ValueKind == JsonValueKind.Null) return null;
            if (typeof(Object).IsAssignableFrom(type) && json.ValueKind == JsonValueKind.String)
                return Load(json.GetString(), type) ?? throw new FileNotFoundException("Missing resource " + json.GetString());
            if (type == typeof(string)) return json.GetString();
            if (type.IsEnum)
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt64());
            if (type == typeof(bool)) return json.GetBoolean();
            if (type.IsPrimitive) return Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                var items = json.EnumerateArray().Select(e => JsonToValue(e, element)).ToArray();
                var array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement e in json.EnumerateArray()) list.Add(JsonToValue(e, type.GetGenericArguments()[0]));
                return list;
            }
            object target = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            foreach (JsonProperty p in json.EnumerateObject())
            {
                if (p.Name == "$type") continue;
                MemberInfo member = FindMember(type, p.Name) ?? throw new InvalidDataException($"{type.Name} has no member '{p.Name}'");
                if (member is FieldInfo f) f.SetValue(target, JsonToValue(p.Value, f.FieldType));
                else if (member is PropertyInfo prop) prop.SetValue(target, JsonToValue(p.Value, prop.PropertyType));
            }
            return target;
        }

        private static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                MemberInfo m = t.GetField(name, flags) ?? (MemberInfo)t.GetProperties(flags).FirstOrDefault(p => p.CanWrite && p.Name == name);
                if (m != null) return m;
            }
            return null;
        }
    }

    // Kept as JSON (key -> int, float or string) in Folder/playerprefs.json, written on every change.
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> __values;

        /// <summary>Folder of the preferences file; default the current directory.</summary>
        public static string Folder { get; set; } = ".";

        private static string FilePath => Path.Combine(Folder, "playerprefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (__values == null)
                    __values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return __values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        /// <summary>
        /// Unity keeps changes in memory until PlayerPrefs.Save or quit; here each set rewrites the
        /// whole file at once.
        /// </summary>
        private static void Set<T>(string key, T value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static void ClearCache() => __values = null;
    }
}
