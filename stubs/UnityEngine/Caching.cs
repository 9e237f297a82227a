// Stand-in for UnityEngine.Caching: the bundle cache; it keeps which versions were marked as cached.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Caching
    {
        /// <summary>
        /// Versions live only in memory for the process; Unity's cache persists on disk between
        /// runs.
        /// </summary>
        private static readonly Dictionary<string, List<Hash128>> versions = new Dictionary<string, List<Hash128>>();
        public static bool ready { get { return true; } }
        internal static void Mark(string name, Hash128 hash)
        {
            if (!versions.TryGetValue(name, out var l)) versions[name] = l = new List<Hash128>();
            if (!l.Contains(hash)) l.Add(hash);
        }
        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
            if (versions.TryGetValue(assetBundleName, out var l)) outCachedVersions.AddRange(l);
        }
        public static bool ClearCache() { versions.Clear(); return true; }
        public static bool ClearAllCachedVersions(string assetBundleName) { return versions.Remove(assetBundleName); }
        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            if (versions.TryGetValue(assetBundleName, out var l)) l.RemoveAll(h => h != hash);
            return true;
        }
    }
}
