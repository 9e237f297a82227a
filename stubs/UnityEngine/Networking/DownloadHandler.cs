// Stand-in for UnityEngine.Networking.DownloadHandler and DownloadHandlerBuffer: hold the reply's bytes.
using System;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        private byte[] bytes;
        internal string failure;
        public bool isDone { get; private set; }
        public string error { get { return failure; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        public byte[] nativeData { get { return bytes; } }
        protected virtual byte[] GetData() { return bytes; }
        /// <summary>
        /// Text is always decoded as UTF-8 here. Unity takes the charset from the reply's
        /// Content-Type header and falls back to UTF-8 only when none is given.
        /// </summary>
        protected virtual string GetText() { var d = GetData(); return d == null ? null : System.Text.Encoding.UTF8.GetString(d); }
        protected virtual float GetProgress() { return isDone ? 1f : 0f; }
        // Called once with the whole reply body; subclasses decode it.
        internal void Receive(byte[] body)
        {
            bytes = body;
            try { Complete(body); }
            finally { isDone = true; }
        }
        protected virtual void Complete(byte[] body) { }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler?.text; }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        protected override void Complete(byte[] body) { System.IO.File.WriteAllBytes(path, body); }
        /// <summary>
        /// Data and text both give null here, where Unity's file handler throws
        /// NotSupportedException for raw data access.
        /// </summary>
        protected override byte[] GetData() { return null; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly bool readable;
        private Texture2D tex;
        private byte[] decoded;
        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { this.readable = readable; }
        public Texture2D texture { get { return Make(); } }
        // The Texture2D is made on first use, on the caller's thread, not on the download's.
        protected override void Complete(byte[] body) { decoded = body; }
        internal Texture2D Make()
        {
            if (tex == null && decoded != null)
            {
                var t = new Texture2D(2, 2);
                if (t.LoadImage(decoded)) tex = t; else failure = "Failed to decode image";
            }
            return tex;
        }
        public static Texture2D GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerTexture)?.Make(); }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle bundle;
        /// <summary>
        /// The crc is ignored here, so no checksum is compared. In Unity, a nonzero crc that does
        /// not match the downloaded data fails the load.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { }
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { cached = new CachedAssetBundle(url, hash); }
        public DownloadHandlerAssetBundle(string url, CachedAssetBundle cachedBundle, uint crc) { cached = cachedBundle; }
        private CachedAssetBundle? cached;
        protected override void Complete(byte[] body) { if (cached.HasValue) Caching.Mark(cached.Value.name, cached.Value.hash); }
        public AssetBundle assetBundle { get { if (bundle == null && nativeData != null) bundle = AssetBundle.LoadFromMemory(nativeData); return bundle; } }
        public static AssetBundle GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle; }
    }
}
