// Stand-in for UnityEngine.Texture2D: keeps its pixels (rows bottom-up, as the engine); PNG/JPG really decoded and
// encoded (StbImageSharp / StbImageWriteSharp); block-compressed formats keep their raw bytes only.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        private byte[] raw;
        private int w, h;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipmapCount becomes 2 for any mip chain, where Unity counts every level down to 1x1.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height, textureFormat); mips = mipChain ? 2 : 1; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount > 1) { }
        /// <summary>
        /// The graphics format is ignored and the texture is always RGBA32, unlike Unity, which
        /// uses the given format.
        /// </summary>
        public Texture2D(int width, int height, Experimental.Rendering.GraphicsFormat format, Experimental.Rendering.TextureCreationFlags flags)
            : this(width, height, TextureFormat.RGBA32, (flags & Experimental.Rendering.TextureCreationFlags.MipChain) != 0) { }
        public Texture2D(int width, int height, Experimental.Rendering.DefaultFormat format, Experimental.Rendering.TextureCreationFlags flags)
            : this(width, height, format == Experimental.Rendering.DefaultFormat.HDR ? TextureFormat.RGBAHalf : TextureFormat.RGBA32, (flags & Experimental.Rendering.TextureCreationFlags.MipChain) != 0) { }

        public TextureFormat format { get; private set; }
        public Experimental.Rendering.GraphicsFormat graphicsFormat
        {
            get { return format == TextureFormat.RGB24 ? Experimental.Rendering.GraphicsFormat.R8G8B8_UNorm : format == TextureFormat.BGRA32 ? Experimental.Rendering.GraphicsFormat.B8G8R8A8_UNorm : Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm; }
        }
        public override int width { get { return w; } set { } }
        public override int height { get { return h; } set { } }
        private int mips;
        public override int mipmapCount { get { return mips; } }

        private void Init(int width, int height, TextureFormat fmt)
        {
            w = System.Math.Max(0, width); h = System.Math.Max(0, height); format = fmt;
            pixels = new Color32[w * h];
            raw = null;
        }
        private static bool Compressed(TextureFormat f) { return Bpp(f) == 0; }
        private static int Bpp(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.Alpha8: case TextureFormat.R8: return 1;
                case TextureFormat.RGB24: return 3;
                case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32: return 4;
                case TextureFormat.RGB565: case TextureFormat.ARGB4444: case TextureFormat.RGBA4444: case TextureFormat.R16: case TextureFormat.RG16: return 2;
                default: return 0;
            }
        }

        public bool Reinitialize(int width, int height) { Init(width, height, format); return true; }
        /// <summary>
        /// hasMipMap is ignored, so mipmapCount keeps its earlier value, unlike Unity.
        /// </summary>
        public bool Reinitialize(int width, int height, TextureFormat fmt, bool hasMipMap) { Init(width, height, fmt); return true; }
        public bool Resize(int width, int height) { return Reinitialize(width, height); }
        public bool Resize(int width, int height, TextureFormat fmt, bool hasMipMap) { return Reinitialize(width, height, fmt, hasMipMap); }
        public void Apply() { updateCount++; }
        /// <summary>
        /// Only counts the update. No mipmaps are built and the texture stays readable, where Unity
        /// uploads it and, when asked, frees the CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { updateCount++; }

        /// <summary>
        /// The mip level is ignored here, so every level reads the full-size pixels.
        /// </summary>
        public Color32[] GetPixels32(int miplevel = 0) { return (Color32[])pixels.Clone(); }
        public void SetPixels32(Color32[] colors, int miplevel = 0) { SetPixels32(0, 0, w, h, colors); }
        /// <summary>
        /// Blocks are not range-checked. A block past the right edge spills into the next row
        /// instead of failing as in Unity.
        /// </summary>
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel = 0)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * w + x + i] = colors[j * blockWidth + i];
        }
        public Color[] GetPixels(int miplevel = 0) { return GetPixels(0, 0, w, h); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = pixels[(y + j) * w + x + i];
            return r;
        }
        public void SetPixels(Color[] colors, int miplevel = 0) { SetPixels(0, 0, w, h, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * w + x + i] = colors[j * blockWidth + i];
        }
        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
            else { x = System.Math.Clamp(x, 0, w - 1); y = System.Math.Clamp(y, 0, h - 1); }
            return y * w + x;
        }
        public Color GetPixel(int x, int y) { return w * h == 0 ? Color.clear : (Color)pixels[Index(x, y)]; }
        /// <summary>
        /// Out-of-range pixels are dropped, while Unity clamps or repeats them by wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }

        // Copies from the active render target (RenderTexture.active) into this texture.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (sx < rt.width && sy < rt.height && dx < w && dy < h) pixels[dy * w + dx] = rt.pixels[sy * rt.width + sx];
                }
        }

        public void LoadRawTextureData(byte[] data)
        {
            // Short data fills only the leading pixels, where Unity throws. 16-bit formats keep
            // the bytes raw and leave the pixels unchanged.
            int bpp = Bpp(format);
            if (bpp == 0) { raw = (byte[])data.Clone(); return; }
            for (int i = 0; i < pixels.Length && (i + 1) * bpp <= data.Length; i++)
            {
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.RGBA32: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                    case TextureFormat.ARGB32: pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.RGB24: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.Alpha8: pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.R8: pixels[i] = new Color32(data[o], 0, 0, 255); break;
                    default: raw = (byte[])data.Clone(); return;
                }
            }
        }
        public void LoadRawTextureData(System.IntPtr data, int size)
        {
            var b = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(data, b, 0, size);
            LoadRawTextureData(b);
        }
        public void LoadRawTextureData<T>(Unity.Collections.NativeArray<T> data) where T : struct
        {
            LoadRawTextureData(System.Runtime.InteropServices.MemoryMarshal.AsBytes(new System.ReadOnlySpan<T>(data.items)).ToArray());
        }
        public byte[] GetRawTextureData()
        {
            int bpp = Bpp(format);
            // Compressed formats with nothing loaded give an empty array, where Unity returns a
            // full-size buffer.
            if (bpp == 0 || raw != null) return raw != null ? (byte[])raw.Clone() : new byte[0];
            var d = new byte[pixels.Length * bpp];
            for (int i = 0; i < pixels.Length; i++)
            {
                var p = pixels[i];
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.RGBA32: d[o] = p.r; d[o + 1] = p.g; d[o + 2] = p.b; d[o + 3] = p.a; break;
                    case TextureFormat.ARGB32: d[o] = p.a; d[o + 1] = p.r; d[o + 2] = p.g; d[o + 3] = p.b; break;
                    case TextureFormat.BGRA32: d[o] = p.b; d[o + 1] = p.g; d[o + 2] = p.r; d[o + 3] = p.a; break;
                    case TextureFormat.RGB24: d[o] = p.r; d[o + 1] = p.g; d[o + 2] = p.b; break;
                    case TextureFormat.Alpha8: d[o] = p.a; break;
                    case TextureFormat.R8: d[o] = p.r; break;
                }
            }
            return d;
        }

        // Packs the textures in rows (tallest first) into this texture, scaled down as a whole to fit maxSize;
        // returns each one's rect in UV space.
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048, bool makeNoLongerReadable = false)
        {
            var order = new int[textures.Length];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            System.Array.Sort(order, (a, b) => (textures[b]?.height ?? 0).CompareTo(textures[a]?.height ?? 0));
            var pos = new (int x, int y)[textures.Length];
            int width = 1;
            foreach (var t in textures) width = System.Math.Max(width, (t?.width ?? 0) + padding);
            width = System.Math.Max(width, (int)System.Math.Ceiling(System.Math.Sqrt(System.Linq.Enumerable.Sum(textures, t => (long)((t?.width ?? 0) + padding) * ((t?.height ?? 0) + padding)))));
            int x = 0, y = 0, row = 0, used = 0;
            foreach (int i in order)
            {
                var t = textures[i];
                int tw = (t?.width ?? 0) + padding, th = (t?.height ?? 0) + padding;
                if (x + tw > width) { x = 0; y += row; row = 0; }
                pos[i] = (x, y);
                x += tw; row = System.Math.Max(row, th); used = System.Math.Max(used, x);
            }
            int aw = System.Math.Max(1, used), ah = System.Math.Max(1, y + row);
            float scale = System.Math.Min(1f, maximumAtlasSize / (float)System.Math.Max(aw, ah));
            Init(System.Math.Max(1, (int)(aw * scale)), System.Math.Max(1, (int)(ah * scale)), Compressed(format) ? TextureFormat.RGBA32 : format);
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                var t = textures[i];
                if (t == null) continue;
                for (int py = 0; py < (int)(t.h * scale); py++)
                    for (int px = 0; px < (int)(t.w * scale); px++)
                    {
                        int dx = (int)(pos[i].x * scale) + px, dy = (int)(pos[i].y * scale) + py;
                        if (dx < w && dy < h) pixels[dy * w + dx] = t.pixels[System.Math.Min(t.h - 1, (int)(py / scale)) * t.w + System.Math.Min(t.w - 1, (int)(px / scale))];
                    }
                rects[i] = new Rect(pos[i].x * scale / w, pos[i].y * scale / h, t.w * scale / w, t.h * scale / h);
            }
            updateCount++;
            return rects;
        }

        // PNG/JPG (and the other formats stb reads) into this texture; false leaves it unchanged.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            // markNonReadable is ignored, so the pixels stay readable, where Unity drops the CPU
            // copy when it is true.
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (System.Exception) { return false; }
            Init(img.Width, img.Height, Compressed(format) ? TextureFormat.RGBA32 : format);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int o = ((h - 1 - y) * w + x) * 4;
                    pixels[y * w + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
                }
            updateCount++;
            return true;
        }
        private byte[] TopDownRgba()
        {
            var d = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var p = pixels[y * w + x];
                    int o = ((h - 1 - y) * w + x) * 4;
                    d[o] = p.r; d[o + 1] = p.g; d[o + 2] = p.b; d[o + 3] = p.a;
                }
            return d;
        }
        public byte[] EncodeToPNG()
        {
            using (var ms = new System.IO.MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(TopDownRgba(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
        public byte[] EncodeToJPG(int quality = 75)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownRgba(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
                return ms.ToArray();
            }
        }
    }
}
