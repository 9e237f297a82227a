// Stand-in for UnityEngine.RenderTexture: a pixel buffer that Graphics.Blit fills and ReadPixels reads; no GPU.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        internal Color32[] pixels;
        private int w, h;
        private static readonly List<RenderTexture> pool = new List<RenderTexture>();
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            w = width; h = height; this.depth = depth; this.format = format; pixels = new Color32[width * height];
        }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat) { }
        public override int width { get { return w; } set { w = value; pixels = new Color32[w * h]; } }
        public override int height { get { return h; } set { h = value; pixels = new Color32[w * h]; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public Rendering.TextureDimension dimension { get; set; } = Rendering.TextureDimension.Tex2D;
        /// <summary>
        /// Always reports success, and Release frees nothing; in Unity, Release frees the texture's
        /// GPU memory.
        /// </summary>
        public bool Create() { return true; }
        public void Release() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            // Reuse matches only size and format, so depth, antiAliasing and readWrite are ignored
            // and a reused texture keeps its old pixels and settings; Unity matches those too.
            var rt = pool.Find(r => r.w == width && r.h == height && r.format == format);
            if (rt != null) { pool.Remove(rt); return rt; }
            return new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing };
        }
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) { return GetTemporary(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat); }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null && !pool.Contains(temp)) pool.Add(temp); }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat = RenderTextureFormat.Default, int depthBufferBits = 0)
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits; msaaSamples = 1;
        }
        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, R8 = 16, BGRA32 = 20 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
}
