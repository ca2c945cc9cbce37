// Stand-in for UnityEngine's data services: Resources (files under <output>/Assets/Resources), TextAsset,
// JsonUtility (Unity's serialization rules over Newtonsoft.Json) and PlayerPrefs (a JSON file in the data directory).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public byte[] bytes => _bytes;
        public string text => Encoding.UTF8.GetString(_bytes);
        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".csv", ".bytes", ".json", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        public static string Root => Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (s_cache.TryGetValue((path, type), out Object cached) && cached) return cached;
            Object loaded = LoadUncached(path, type);
            if (loaded != null) { loaded.name = Path.GetFileName(path); s_cache[(path, type)] = loaded; }
            return loaded;
        }

        /// <summary>
        /// Any path, even one with no file, gives a placeholder for the art types below, where
        /// Unity returns null.
        /// </summary>
        private static Object LoadUncached(string path, Type type)
        {
            string basePath = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            // An untyped Load(path) never takes this branch, so a ScriptableObject is found only
            // when asked for by its type; Unity's untyped Load returns any asset at the path.
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (!File.Exists(basePath + ".json")) return null;
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.name = Path.GetFileName(path);
                Populate(so, JObject.Parse(File.ReadAllText(basePath + ".json")));
                return ScriptableObject.Register(so);
            }
            if ((type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && s_prefabs.TryGetValue(path, out (Func<GameObject> build, bool active) prefabBuilder))
            {
                // The prefab lives in the scene under this root; a Unity prefab asset is not part
                // of any scene.
                if (!s_prefabRoot) { s_prefabRoot = new GameObject("Prefabs"); s_prefabRoot.SetActive(false); Object.DontDestroyOnLoad(s_prefabRoot); }
                GameObject prefab = prefabBuilder.build();
                prefab.transform.SetParent(s_prefabRoot.transform, false);
                prefab.SetActive(prefabBuilder.active);
                return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) as Object : prefab;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = TextExtensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
                if (file != null) return new TextAsset(File.ReadAllBytes(file));
            }
            // Art is not shipped: sprites, textures, clips and materials load as blank placeholders.
            if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(AudioClip) || type == typeof(Material))
                return (Object)Activator.CreateInstance(type, true);
            return null;
        }

        // A field referring to another asset holds that asset's Resources path, or the sub-asset itself written in place
        // (with its class in "m_Script" where the field's type is a base class); lists of those alike.
        private static void Populate(ScriptableObject so, JObject json)
        {
            JsonUtility.FromJsonOverwrite(json.ToString(), so);
            foreach (JProperty p in json.Properties())
            {
                if (!(so.GetType().GetField(p.Name) is FieldInfo f)) continue;
                if (typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(so, Asset(p.Value, f.FieldType));
                else if (UnitySerialization.ElementType(f.FieldType) is Type e && typeof(Object).IsAssignableFrom(e) && p.Value is JArray items)
                {
                    IList list = f.FieldType.IsArray ? Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(f.FieldType);
                    for (int i = 0; i < items.Count; i++)
                        if (list is Array) list[i] = Asset(items[i], e); else list.Add(Asset(items[i], e));
                    f.SetValue(so, list);
                }
            }
        }

        private static Object Asset(JToken value, Type type)
        {
            if (value.Type == JTokenType.String) return Load((string)value, type);
            if (!(value is JObject json) || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            Type t = json["m_Script"] is JToken script ? type.Assembly.GetTypes().First(c => c.Name == (string)script && type.IsAssignableFrom(c)) : type;
            var sub = (ScriptableObject)Activator.CreateInstance(t, true);
            sub.name = t.Name;
            Populate(sub, json);
            return ScriptableObject.Register(sub);
        }

        // Prefabs: the host registers a builder under the prefab's Resources path (it builds the prefab inactive); the
        // prefab sits under an inactive root (no life cycle, as an asset) until the game instantiates it.
        private static readonly Dictionary<string, (Func<GameObject>, bool)> s_prefabs = new Dictionary<string, (Func<GameObject>, bool)>();
        private static GameObject s_prefabRoot;

        public static void RegisterPrefab(string path, Func<GameObject> build, bool active = true) => s_prefabs[path] = (build, active);

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Select(f => Path.GetFileNameWithoutExtension(f)).Distinct()
                .Select(n => Load<T>(path.TrimEnd('/') + "/" + n)).Where(o => o != null).ToArray();
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // Unity's rules: public and [SerializeField] fields (no properties), [NonSerialized] skipped, no dictionaries,
    // enums as numbers, [Serializable] classes nested (never null after reading), lists and arrays of those.
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
            Error = (sender, e) => e.ErrorContext.Handled = true,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = UnitySerialization.NewInstance(type);
            JsonConvert.PopulateObject(json, obj, s_settings);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => UnitySerialization.IsSerialized(f, false)));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.ValueProvider = new DefaultingProvider(p.ValueProvider, ((FieldInfo)member).FieldType);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                c.OnDeserializedCallbacks.Insert(0, (o, _) => FillNulls(o));
                return c;
            }

            // After reading, as Unity: no null strings, nested classes, lists or list entries.
            private void FillNulls(object o)
            {
                foreach (FieldInfo f in GetSerializableMembers(o.GetType()).Cast<FieldInfo>())
                {
                    object v = f.GetValue(o);
                    if (v == null) f.SetValue(o, UnitySerialization.DefaultFor(f.FieldType, f.DeclaringType));
                    else if (v is IList list && UnitySerialization.ElementType(f.FieldType) is Type e && (UnitySerialization.IsSerializableClass(e) || e == typeof(string)))
                        for (int i = 0; i < list.Count; i++)
                            if (list[i] == null) list[i] = UnitySerialization.DefaultFor(e, null);
                }
            }

            private sealed class DefaultingProvider : IValueProvider
            {
                private readonly IValueProvider _inner;
                private readonly Type _type;
                public DefaultingProvider(IValueProvider inner, Type type) { _inner = inner; _type = type; }
                public void SetValue(object target, object value) => _inner.SetValue(target, value);
                public object GetValue(object target)
                {
                    object v = _inner.GetValue(target);
                    if (v == null) return UnitySerialization.DefaultFor(_type, target.GetType());
                    if (!(v is IList list) || !(UnitySerialization.ElementType(_type) is Type e) || !UnitySerialization.IsSerializableClass(e) || !list.Contains(null)) return v;
                    var copy = (IList)(v is Array ? Array.CreateInstance(e, list.Count) : Activator.CreateInstance(_type));
                    for (int i = 0; i < list.Count; i++)
                        if (copy is Array arr) arr.SetValue(list[i] ?? UnitySerialization.DefaultFor(e, null), i); else copy.Add(list[i] ?? UnitySerialization.DefaultFor(e, null));
                    return copy;
                }
            }
        }
    }

    // Unity's serialization rules, shared by JsonUtility and Instantiate.
    internal static class UnitySerialization
    {
        internal static object NewInstance(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        internal static bool IsSerializableClass(Type t) =>
            t.IsClass && t != typeof(string) && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
            && t.Assembly != typeof(object).Assembly && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);

        private static bool IsSerializableValue(Type t, bool objects) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || (objects && typeof(Object).IsAssignableFrom(t))
            || (t.IsValueType && t.Assembly != typeof(object).Assembly && (t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine"))
            || IsSerializableClass(t);

        internal static Type ElementType(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        // Public or [SerializeField], not readonly or [NonSerialized], of a type Unity serializes (objects: references to UnityEngine.Object).
        internal static bool IsSerialized(FieldInfo f, bool objects)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) return false;
            Type e = ElementType(f.FieldType);
            return e != null ? ElementType(e) == null && IsSerializableValue(e, objects) : IsSerializableValue(f.FieldType, objects);
        }

        // What a null field reads back as: "" for strings, empty lists, a default instance of a [Serializable] class.
        internal static object DefaultFor(Type t, Type declaring)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (ElementType(t) != null) return Activator.CreateInstance(t);
            // A field whose type is the class declaring it stays null, where Unity nests such
            // fields up to a depth limit.
            return IsSerializableClass(t) && t != declaring ? NewInstance(t) : null;
        }
    }

    // Kept in <data directory>/PlayerPrefs.json, written on each change.
    public static class PlayerPrefs
    {
        private static Dictionary<string, JToken> s_values;
        private static string s_file;

        private static Dictionary<string, JToken> Values
        {
            get
            {
                string file = Path.Combine(Application.DataDirectory, "PlayerPrefs.json");
                if (s_values == null || s_file != file)
                {
                    s_file = file;
                    s_values = File.Exists(file)
                        ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(file)) ?? new Dictionary<string, JToken>()
                        : new Dictionary<string, JToken>();
                }
                return s_values;
            }
        }

        /// <summary>
        /// Every change rewrites the file; Unity keeps changes in memory until Save or quit.
        /// </summary>
        private static void Set(string key, JToken value) { Values[key] = value; Save(); }
        private static T Get<T>(string key, T defaultValue, JTokenType type) =>
            Values.TryGetValue(key, out JToken v) && v.Type == type ? v.ToObject<T>() : defaultValue;

        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue, JTokenType.Integer);
        public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue, JTokenType.Float);
        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue, JTokenType.String);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_file ?? Path.Combine(Application.DataDirectory, "x")));
            File.WriteAllText(s_file ?? Path.Combine(Application.DataDirectory, "PlayerPrefs.json"), JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
