// Stand-in for UnityEngine.CachedAssetBundle: a bundle name with its version hash.
namespace UnityEngine
{
    public struct CachedAssetBundle
    {
        public CachedAssetBundle(string name, Hash128 hash) { this.name = name; this.hash = hash; }
        public string name { get; set; }
        public Hash128 hash { get; set; }
    }
}
