// Stand-in for UnityEngine.Resources (Unity engine asset loading) from the Resources folders the repo ships.
// A path loads, without extension: NAME.txt/.json/.bytes/.csv/.xml → TextAsset; NAME.prefab.json → GameObject
// ({"name", "active", "tag", "components": [{"type", "fields": {...}}], "children": [...]}); NAME.asset.json → ScriptableObject
// ({"type", "fields": {...}}; also other engine assets such as an AnimationClip or an animator controller, whose
// arrays of engine objects may be written inline as their properties); NAME.mixer.json → AudioMixer ({"groups": ["Master", "Master/SE", ...]}); NAME.wav → AudioClip;
// NAME.png/.jpg → Texture2D (a Sprite of the whole image where a Sprite is asked for). An asset bundle's scene NAME.unity holds its
// root objects in the prefab form (a JSON array of them), made in the scene when SceneManager loads it.
// A field given a string where it wants a UnityEngine.Object loads that path ("MIXERPATH#GROUP": a mixer's group). Missing → null.
// A UnityEvent field takes its persistent calls: {"calls": [{"target": "./PATH", "method": "NAME", "argument": VALUE}]} (argument optional).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Folders searched in order; default: every Resources folder under 004_Delta/ and 003_IwSdk/ found from the current directory upward.</summary>
        public static readonly List<string> Roots = DefaultRoots();
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] textExts = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };

        static List<string> DefaultRoots()
        {
            for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d is not null; d = d.Parent)
            {
                var parts = new[] { "004_Delta", "003_IwSdk" }.Select(p => Path.Combine(d.FullName, p)).Where(Directory.Exists).ToList();
                if (parts.Count > 0) return parts.SelectMany(p => Directory.EnumerateDirectories(p, "Resources", SearchOption.AllDirectories)).ToList();
            }
            return new List<string>();
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var root in Roots)
            {
                var full = Path.Combine(root, path);
                var dir = Path.GetDirectoryName(full);
                if (!Directory.Exists(dir)) continue;
                foreach (var file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f))
                    if (Stem(file) == Path.GetFileName(full) && FromFile(file, systemTypeInstance) is Object o) return o;
            }
            return null;
        }
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(() => Load(path, type));
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance) =>
            Roots.Select(r => Path.Combine(r, path)).Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*", SearchOption.AllDirectories).OrderBy(f => f))
                .Select(f => FromFile(f, systemTypeInstance)).Where(o => o is not null).ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        /// <summary>As in Unity, the array is of the asked type, so callers may cast it to that type's array.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.ArrayOf(type, EngineLoop.FindAll(type, true).Concat(cache.Values.Where(type.IsInstanceOfType)));
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(() => cache.Clear());

        static string Stem(string file)
        {
            var n = Path.GetFileName(file);
            foreach (var s in new[] { ".prefab.json", ".asset.json", ".mixer.json" }) if (n.EndsWith(s)) return n[..^s.Length];
            return Path.GetFileNameWithoutExtension(n);
        }

        internal static Object FromFile(string file, Type type)
        {
            if (!cache.TryGetValue(file, out var asset))
            {
                string name = Stem(file);
                if (file.EndsWith(".prefab.json")) asset = Prefab(JsonDocument.Parse(File.ReadAllText(file)).RootElement, null);
                else if (file.EndsWith(".asset.json")) asset = Asset(JsonDocument.Parse(File.ReadAllText(file)).RootElement);
                else if (file.EndsWith(".mixer.json")) asset = Audio.AudioMixer.FromJson(File.ReadAllText(file));
                else if (file.EndsWith(".wav")) asset = WavUtility.ToAudioClip(File.ReadAllBytes(file));
                else if (file.EndsWith(".png") || file.EndsWith(".jpg")) { var t = new Texture2D(2, 2); asset = t.LoadImage(File.ReadAllBytes(file)) ? t : null; }
                else if (textExts.Contains(Path.GetExtension(file).ToLowerInvariant())) asset = new TextAsset(File.ReadAllBytes(file));
                else return null;
                if (asset is null) return null;
                asset.name = name;
                cache[file] = asset;
            }
            if (type.IsInstanceOfType(asset)) return asset;
            if (type == typeof(Sprite) && asset is Texture2D tex)
            {
                if (!cache.TryGetValue(file + "#Sprite", out var sprite)) cache[file + "#Sprite"] = sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                return sprite;
            }
            return typeof(Component).IsAssignableFrom(type) && asset is GameObject g ? g.GetComponent(type) : null;
        }

        // A reference inside a prefab: "./" and a child path from the prefab's root ("./" alone: the root); set once the
        // whole prefab is built. Fields of Object arrays or lists take a JSON array of such strings or Resources paths.
        [ThreadStatic] static List<Action<GameObject>> pendingRefs;
        static object Ref(string path, Type type, GameObject root)
        {
            if (type == typeof(Audio.AudioMixerGroup) && path.Contains('#'))
                return Load<Audio.AudioMixer>(path.Split('#')[0])?.FindMatchingGroups(path.Split('#')[1]).FirstOrDefault();
            if (!path.StartsWith("./") || root is null)
            {
                var outer = pendingRefs;
                pendingRefs = null;
                try { return Load(path, type); } finally { pendingRefs = outer; }
            }
            var t = path == "./" ? root.transform : root.transform.Find(path.Substring(2));
            return t is null ? null : type == typeof(GameObject) ? t.gameObject : type == typeof(Transform) ? t : t.GetComponent(type);
        }

        static GameObject Prefab(JsonElement e, Transform parent)
        {
            bool was = EngineLoop.buildingAsset, root = pendingRefs is null;
            EngineLoop.buildingAsset = true;
            if (root) pendingRefs = new List<Action<GameObject>>();
            try
            {
                var g = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject");
                if (e.TryGetProperty("active", out var a)) g.SetActiveSilently(a.GetBoolean());
                if (e.TryGetProperty("tag", out var tg)) g.tag = tg.GetString();
                g.transform.SetParent(parent, false);
                if (e.TryGetProperty("components", out var cs))
                    foreach (var c in cs.EnumerateArray())
                    {
                        var t = EngineLoop.FindType(c.GetProperty("type").GetString());
                        var comp = t is null ? null : t == typeof(Transform) ? g.transform : g.AddComponent(t);
                        if (comp is null) { Debug.LogWarning($"The referenced script on this Behaviour ({c.GetProperty("type")}) is missing!"); continue; }
                        SetFields(comp, c);
                    }
                if (e.TryGetProperty("children", out var ch)) foreach (var c in ch.EnumerateArray()) Prefab(c, g.transform);
                if (root) foreach (var r in pendingRefs) r(g);
                return g;
            }
            finally { EngineLoop.buildingAsset = was; if (root) pendingRefs = null; }
        }

        /// <summary>A scene file's root objects (a JSON array of objects written as a prefab is, or one such object) made in the scene being loaded.</summary>
        internal static void SceneRoots(string file)
        {
            var e = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            foreach (var r in e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().ToArray() : new[] { e })
            {
                var made = Prefab(r, null);
                Object.Instantiate(made).name = made.name;
            }
        }

        static Object Asset(JsonElement e)
        {
            var t = EngineLoop.FindType(e.GetProperty("type").GetString());
            if (t is null || !typeof(Object).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) return null;
            var o = (Object)Activator.CreateInstance(t, true);
            SetFields(o, e);
            (o as ScriptableObject)?.Awaken();
            return o;
        }

        static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };
        // The element type of a field holding a plain [Serializable] class (not an engine object, string or value type), an array or a List of them, or null.
        static Type Nested(Type t)
        {
            var et = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : t;
            return et.IsClass && et != typeof(string) && !typeof(Object).IsAssignableFrom(et) && et.IsSerializable && !(et.Namespace ?? "").StartsWith("System") ? et : null;
        }

        // The element type of a field holding a [Serializable] struct of the project's, or null.
        static Type Struct(Type t)
        {
            var et = t.IsArray ? t.GetElementType() : t;
            return et.IsValueType && !et.IsPrimitive && !et.IsEnum && et.IsDefined(typeof(SerializableAttribute), false) && et.Assembly != typeof(Object).Assembly && !(et.Namespace ?? "").StartsWith("System") ? et : null;
        }

        static void SetFields(object target, JsonElement e)
        {
            if (e.TryGetProperty("fields", out var fs)) SetMembers(target, fs);
        }

        static void SetMembers(object target, JsonElement fs)
        {
            foreach (var p in fs.EnumerateObject())
            {
                FieldInfo f = null;
                // A field, or the field behind a stand-in's auto-property of that name (the stand-ins keep Unity's names as properties).
                for (var t = target.GetType(); t is not null && f is null; t = t.BaseType) f = t.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) ?? t.GetField("<" + p.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f is null) continue;
                var v = p.Value;
                var et = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) ? f.FieldType.GetGenericArguments()[0] : null;
                Action<GameObject> set = null;
                if (typeof(Object).IsAssignableFrom(f.FieldType) && v.ValueKind == JsonValueKind.String)
                    set = root => f.SetValue(target, Ref(v.GetString(), f.FieldType, root));
                else if (et is not null && typeof(Object).IsAssignableFrom(et) && v.ValueKind == JsonValueKind.Array)
                    set = root =>
                    {
                        var items = v.EnumerateArray().Select(i => i.ValueKind == JsonValueKind.String ? Ref(i.GetString(), et, root) : i.ValueKind == JsonValueKind.Object ? i.Deserialize(et, jsonOptions) : null).ToArray();
                        var arr = Array.CreateInstance(et, items.Length);
                        for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                        f.SetValue(target, f.FieldType.IsArray ? arr : Activator.CreateInstance(f.FieldType, arr));
                    };
                else if (Nested(f.FieldType) is Type nt && v.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                {
                    // A serializable class of the project's (or an array of them) may hold references: filled member by member.
                    var items = (v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToArray() : new[] { v }).Select(i => { var o = Activator.CreateInstance(nt, true); SetMembers(o, i); return o; }).ToArray();
                    var arr = Array.CreateInstance(nt, items.Length);
                    for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                    f.SetValue(target, f.FieldType.IsArray ? arr : f.FieldType.IsGenericType ? Activator.CreateInstance(f.FieldType, arr) : items[0]);
                }
                else if (Struct(f.FieldType) is Type st && v.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                {
                    // A serializable struct of the project's (or an array of them): filled as boxes, copied in once their references are set.
                    var boxes = (v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToArray() : new[] { v }).Select(i => { var o = Activator.CreateInstance(st); SetMembers(o, i); return o; }).ToArray();
                    set = root =>
                    {
                        var arr = Array.CreateInstance(st, boxes.Length);
                        for (int i = 0; i < boxes.Length; i++) arr.SetValue(boxes[i], i);
                        f.SetValue(target, f.FieldType.IsArray ? arr : boxes[0]);
                    };
                }
                else f.SetValue(target, v.Deserialize(f.FieldType, jsonOptions));
                if (set is null) continue;
                if (pendingRefs is not null) pendingRefs.Add(set); else set(null);
            }
        }
    }
}
