// Stand-in for JsonUtility (JSONSerializeModule) and Resources (CoreModule). JsonUtility follows Unity's rules:
// public and [SerializeField] fields of [Serializable] types, no dictionaries, no properties. Resources loads from
// the `Resources` folders under src/: text assets, ScriptableObjects from JSON files, sprites from images; prefabs
// and other assets the host registers under a path. In those JSON asset files an Object field holds the Resources
// path of the asset it refers to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var node = Write(obj);
            return node.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            JsonNode node;
            try { node = JsonNode.Parse(json, documentOptions: new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            if (node is not JsonObject o) throw new ArgumentException("JSON must represent an object type.");
            // FromJson builds an instance of any type here, ScriptableObject and MonoBehaviour
            // types included, whereas Unity's JsonUtility.FromJson refuses types derived from
            // UnityEngine.Object and requires FromJsonOverwrite for them.
            var target = Activator.CreateInstance(type, true);
            Fill(target, o);
            return target;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (JsonNode.Parse(json) is JsonObject o) Fill(objectToOverwrite, o);
        }

        /// <summary>The fields Unity serializes on a type (public or [SerializeField], of serializable types).</summary>
        public static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var cur = t; cur != null && cur != typeof(object) && cur != typeof(Object) && cur != typeof(ScriptableObject) && cur != typeof(MonoBehaviour) && cur != typeof(Behaviour) && cur != typeof(Component); cur = cur.BaseType) chain.Insert(0, cur);
            foreach (var cur in chain)
                foreach (var f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && !f.Name.Contains('<') && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))
                        yield return f;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(t) && !t.IsGenericTypeDefinition;
        }

        static JsonNode Write(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e));
                case IConvertible c when v.GetType().IsPrimitive: return JsonValue.Create(Convert.ToDecimal(c));
                case Object uo: return new JsonObject { ["instanceID"] = uo.GetInstanceID() };
                case IList list:
                    var arr = new JsonArray();
                    foreach (var e in list) arr.Add(e == null ? (IsStringList(list) ? JsonValue.Create("") : new JsonObject()) : Write(e));
                    return arr;
            }
            var o = new JsonObject();
            foreach (var f in Fields(v.GetType()))
            {
                var fv = f.GetValue(v);
                if (fv == null && f.FieldType == typeof(string)) o[f.Name] = "";
                else if (fv == null && (f.FieldType.IsArray || typeof(IList).IsAssignableFrom(f.FieldType))) o[f.Name] = new JsonArray();
                else if (fv == null && typeof(Object).IsAssignableFrom(f.FieldType)) o[f.Name] = new JsonObject { ["instanceID"] = 0 };
                else if (fv == null) o[f.Name] = Write(Activator.CreateInstance(f.FieldType));
                else o[f.Name] = Write(fv);
            }
            return o;
        }
        static bool IsStringList(IList l) { var t = l.GetType(); return t == typeof(string[]) || t == typeof(List<string>); }

        static void Fill(object target, JsonObject o)
        {
            foreach (var f in Fields(target.GetType()))
                if (o.TryGetPropertyValue(f.Name, out var n)) f.SetValue(target, Read(n, f.FieldType, f.GetValue(target)));
        }

        static object Read(JsonNode n, Type t, object existing = null)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : (t == typeof(string) ? null : existing);
            if (t == typeof(string)) return n is JsonValue sv && sv.TryGetValue<string>(out var s) ? s : n.ToJsonString();
            if (t == typeof(bool)) return n.GetValueKind() == JsonValueKind.True || (n.GetValueKind() == JsonValueKind.Number && n.GetValue<double>() != 0);
            if (t.IsEnum) return n.GetValueKind() == JsonValueKind.String ? Enum.Parse(t, n.GetValue<string>(), true) : Enum.ToObject(t, (long)n.GetValue<double>());
            if (t.IsPrimitive)
            {
                if (n.GetValueKind() == JsonValueKind.String && double.TryParse(n.GetValue<string>(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var ds)) return Convert.ChangeType(ds, t);
                if (n.GetValueKind() != JsonValueKind.Number) return Activator.CreateInstance(t);
                var d = n.GetValue<double>();
                return t == typeof(float) ? (float)d : t == typeof(double) ? d : Convert.ChangeType(Math.Truncate(d), t);
            }
            // An asset file names the sprite, clip or asset it refers to by its Resources path.
            if (typeof(Object).IsAssignableFrom(t)) return n is JsonValue rv && rv.TryGetValue<string>(out var rp) ? Resources.Load(rp, t) : existing;
            if (t.IsArray)
            {
                var et = t.GetElementType();
                var items = (n as JsonArray)?.Select(x => Read(x, et)).ToList() ?? new List<object>();
                var arr = Array.CreateInstance(et, items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                if (n is JsonArray ja) foreach (var x in ja) list.Add(Read(x, t.GetGenericArguments()[0]));
                return list;
            }
            if (n is not JsonObject jo) return existing;
            var obj = existing ?? Activator.CreateInstance(t, true);
            Fill(obj, jo);
            return obj;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<Object>> registered = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] imageExt = { ".png", ".jpg", ".jpeg" };
        static readonly string[] audioExt = { ".ogg", ".wav", ".mp3" };
        static readonly string[] videoExt = { ".mp4", ".webm", ".mov" };

        /// <summary>The folders that hold Resources (every `Resources` folder under the game's src/).</summary>
        public static List<string> Roots = new List<string>();

        /// <summary>The host registers an asset (a prefab, a clip) under a Resources path.</summary>
        public static void Register(string path, Func<Object> factory) { registered[path] = factory; cache.Remove(path); }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (cache.TryGetValue(key, out var hit) && hit) return hit;
            Object result = null;
            if (registered.TryGetValue(path, out var f)) result = f();
            result ??= LoadFile(path, type);
            if (result != null && !type.IsInstanceOfType(result)) result = null;
            if (result != null) cache[key] = result;
            return result;
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // The load finishes before LoadAsync returns, so the request is already complete when
            // the caller gets it; Unity loads in the background, and the request usually completes
            // on a later frame.
            var r = new ResourceRequest { asset = Load<T>(path) };
            r.Complete();
            return r;
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var root in Roots)
            {
                var dir = Path.Combine(root, path);
                if (!Directory.Exists(dir)) continue;
                foreach (var file in Directory.GetFiles(dir)) if (!file.EndsWith(".meta")) names.Add(Path.GetFileNameWithoutExtension(file));
            }
            foreach (var k in registered.Keys)
                if (k.StartsWith(path.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase) && !k.Substring(path.TrimEnd('/').Length + 1).Contains('/')) names.Add(k.Substring(path.TrimEnd('/').Length + 1));
            return names.OrderBy(n => n, StringComparer.Ordinal).Select(n => Load<T>(path.TrimEnd('/') + "/" + n)).Where(a => a != null).ToArray();
        }

        static string Find(string path, string[] exts)
        {
            foreach (var root in Roots)
                foreach (var e in exts)
                {
                    var p = Path.Combine(root, path + e);
                    if (File.Exists(p)) return p;
                }
            return null;
        }

        static Object LoadFile(string path, Type type)
        {
            string file;
            if ((type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Object)) && (file = Find(path, imageExt)) != null)
            {
                var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                tex.LoadImage(File.ReadAllBytes(file));
                // Loading with the Object type gives a Sprite here, built over the whole image
                // with a centred pivot, and any image file can become a Sprite. In Unity an
                // untyped Resources.Load of an image gives its Texture2D, and a Sprite exists only
                // when the texture is imported as one.
                if (type == typeof(Texture2D) || type == typeof(Texture)) return tex;
                var sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sp.name = tex.name;
                return sp;
            }
            if ((type == typeof(AudioClip) || type == typeof(Object)) && (file = Find(path, audioExt)) != null)
                return AudioClip.FromFile(file);
            if ((type == typeof(Video.VideoClip) || type == typeof(Object)) && (file = Find(path, videoExt)) != null)
                return new Video.VideoClip(file);
            if ((file = Find(path, new[] { ".json", ".txt", ".bytes", ".asset" })) != null)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
                {
                    var so = ScriptableObject.CreateInstance(type);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                    so.name = name;
                    return so;
                }
                if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(File.ReadAllBytes(file), name);
            }
            return null;
        }
    }
}
