// Stand-in for UnityEngine.AssetBundleManifest: read from a bundle's AssetBundleManifest.json entry,
// {"bundles": {"NAME": {"hash": "32 hex digits", "dependencies": ["NAME", ...]}}}.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, (Hash128 hash, string[] deps)> bundles = new Dictionary<string, (Hash128, string[])>();

        internal static AssetBundleManifest Parse(string json)
        {
            var m = new AssetBundleManifest { name = "AssetBundleManifest" };
            using (var doc = JsonDocument.Parse(json))
                if (doc.RootElement.TryGetProperty("bundles", out var bs))
                    foreach (var b in bs.EnumerateObject())
                    {
                        // A bundle entry without a hash gets one computed from its name here,
                        // whereas Unity's built manifests carry a build hash for every bundle.
                        var h = b.Value.TryGetProperty("hash", out var hv) ? Hash128.Parse(hv.GetString()) : Hash128.Compute(b.Name);
                        // Missing dependencies read as none.
                        var d = b.Value.TryGetProperty("dependencies", out var dv) ? dv.EnumerateArray().Select(x => x.GetString()).ToArray() : new string[0];
                        m.bundles[b.Name] = (h, d);
                    }
            return m;
        }
        public Hash128 GetAssetBundleHash(string assetBundleName) { return bundles.TryGetValue(assetBundleName, out var b) ? b.hash : default; }
        public string[] GetDirectDependencies(string assetBundleName) { return bundles.TryGetValue(assetBundleName, out var b) ? b.deps.ToArray() : new string[0]; }
        public string[] GetAllDependencies(string assetBundleName)
        {
            var seen = new List<string>();
            var todo = new Stack<string>(GetDirectDependencies(assetBundleName));
            while (todo.Count > 0)
            {
                var d = todo.Pop();
                if (seen.Contains(d)) continue;
                seen.Add(d);
                foreach (var x in GetDirectDependencies(d)) todo.Push(x);
            }
            return seen.ToArray();
        }
    }
}
