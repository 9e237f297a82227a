// Stand-in for UnityEngine.AssetBundle: a bundle is a zip archive (or a folder) of assets written as the
// stand-in Resources folders write them (NAME.prefab.json, NAME.asset.json, text files; PNG/JPG images load as
// Texture2D/Sprite; a scene NAME.unity holds its root objects as prefabs are written, loaded by SceneManager). Entries are named by their path in the archive. Data that is no such archive loads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private string root;
        private string[] files;
        private readonly List<Object> made = new List<Object>();

        private static string AssetName(string rel)
        {
            rel = rel.Replace('\\', '/');
            foreach (var s in new[] { ".prefab.json", ".asset.json" }) if (rel.EndsWith(s, StringComparison.OrdinalIgnoreCase)) return rel.Substring(0, rel.Length - 5).ToLowerInvariant();
            return rel.ToLowerInvariant();
        }
        private static AssetBundle Open(string dir, string name)
        {
            var b = new AssetBundle { root = dir, name = name };
            b.files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            // Loading the same bundle twice gives a second bundle here; Unity refuses a bundle
            // whose files are already loaded and reports an error.
            loaded.Add(b);
            return b;
        }
        /// <summary>
        /// crc is ignored here; Unity fails the load when a nonzero crc does not match the data.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc = 0)
        {
            if (binary == null || binary.Length < 4) return null;
            string dir = Path.Combine(Path.GetTempPath(), "assetbundles", Guid.NewGuid().ToString("N"));
            try
            {
                // An archive with no entries is an empty bundle.
                Directory.CreateDirectory(dir);
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read)) zip.ExtractToDirectory(dir);
            }
            catch (InvalidDataException) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
            return Open(dir, "");
        }
        /// <summary>
        /// crc and offset are ignored: the whole file is read from its start.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc = 0, ulong offset = 0)
        {
            if (Directory.Exists(path)) return Open(path, Path.GetFileName(path));
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var b = LoadFromMemory(File.ReadAllBytes(path), crc);
            if (b != null) b.name = Path.GetFileName(path);
            return b;
        }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc = 0)
        {
            var r = new AssetBundleCreateRequest();
            r.load = () => r.assetBundle = LoadFromMemory(binary, crc);
            return r;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0, ulong offset = 0)
        {
            var r = new AssetBundleCreateRequest();
            r.load = () => r.assetBundle = LoadFromFile(path, crc, offset);
            return r;
        }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { return loaded.ToArray(); }

        public string[] GetAllAssetNames()
        {
            return files.Select(f => AssetName(Path.GetRelativePath(root, f))).Where(n => !n.EndsWith(".unity")).ToArray();
        }
        public string[] GetAllScenePaths() { return files.Select(f => AssetName(Path.GetRelativePath(root, f))).Where(n => n.EndsWith(".unity")).ToArray(); }
        public bool Contains(string name) { return Find(name) != null; }
        /// <summary>The file of a loaded bundle's scene of that path or name (NAME.unity), or null.</summary>
        internal static string SceneFile(string path) { return loaded.Select(b => b.Find(path.EndsWith(".unity") ? path : path + ".unity")).FirstOrDefault(f => f != null); }

        private string Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string n = name.Replace('\\', '/').ToLowerInvariant();
            foreach (var f in files)
            {
                string a = AssetName(Path.GetRelativePath(root, f));
                if (a == n || Path.GetFileNameWithoutExtension(a) == n || Path.GetFileName(a) == n) return f;
            }
            return null;
        }
        /// <summary>
        /// Each call builds a new object from the file, whereas Unity gives back the same loaded
        /// object for the same asset.
        /// </summary>
        private Object Load(string file, Type type)
        {
            Object o;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (type == typeof(AssetBundleManifest) || (type == typeof(Object) && Path.GetFileNameWithoutExtension(file) == "AssetBundleManifest"))
                o = AssetBundleManifest.Parse(File.ReadAllText(file));
            else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
            {
                var t = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                if (!t.LoadImage(File.ReadAllBytes(file))) return null;
                o = type == typeof(Sprite) ? Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)) : t;
            }
            else o = Resources.FromFile(file, type);
            if (o != null && !type.IsInstanceOfType(o)) return null;
            if (o != null) made.Add(o);
            return o;
        }
        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        public Object LoadAsset(string name, Type type) { var f = Find(name); return f != null ? Load(f, type) : null; }
        public Object[] LoadAssetWithSubAssets(string name) { return LoadAssetWithSubAssets(name, typeof(Object)); }
        /// <summary>
        /// Only the main asset is returned here; Unity also returns its sub-assets, such as the
        /// sprites within a texture.
        /// </summary>
        public Object[] LoadAssetWithSubAssets(string name, Type type) { var o = LoadAsset(name, type); return o != null ? new[] { o } : new Object[0]; }
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return LoadAssetWithSubAssets(name, typeof(T)).Cast<T>().ToArray(); }
        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public T[] LoadAllAssets<T>() where T : Object { return LoadAllAssets(typeof(T)).Cast<T>().ToArray(); }
        public Object[] LoadAllAssets(Type type) { return files.Where(f => !f.EndsWith(".unity")).Select(f => Load(f, type)).Where(o => o != null).ToArray(); }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var r = new AssetBundleRequest();
            r.load = () => { var o = LoadAsset(name, type); r.allAssets = o != null ? new[] { o } : new Object[0]; };
            return r;
        }
        public AssetBundleRequest LoadAllAssetsAsync() { return LoadAllAssetsAsync(typeof(Object)); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() { return LoadAllAssetsAsync(typeof(T)); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            var r = new AssetBundleRequest();
            r.load = () => r.allAssets = LoadAllAssets(type);
            return r;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in made) if (o != null) DestroyImmediate(o);
            made.Clear();
            loaded.Remove(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal Action load;
        internal AssetBundleCreateRequest() : base(null) { finish = () => load?.Invoke(); }
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Action load;
        internal AssetBundleRequest() : base(null) { finish = () => load?.Invoke(); }
        public Object asset { get { return allAssets.Length > 0 ? allAssets[0] : null; } }
        public Object[] allAssets { get; internal set; } = new Object[0];
    }
}
