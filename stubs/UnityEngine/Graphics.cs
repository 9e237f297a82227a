// Stand-in for UnityEngine.Graphics: copies pixels between textures (scaled, nearest); draws nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        private static Color32[] Pixels(Texture t) { return t is Texture2D t2 ? t2.pixels : (t as RenderTexture)?.pixels; }

        private static void Copy(Texture src, Texture dest, Vector2 scale, Vector2 offset)
        {
            Color32[] s = Pixels(src), d = Pixels(dest);
            if (d == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    if (s == null || src.width == 0 || src.height == 0) { d[y * dest.width + x] = new Color32(0, 0, 0, 255); continue; }
                    float u = ((x + 0.5f) / dest.width) * scale.x + offset.x, v = ((y + 0.5f) / dest.height) * scale.y + offset.y;
                    int sx = System.Math.Clamp((int)(u * src.width), 0, src.width - 1), sy = System.Math.Clamp((int)(v * src.height), 0, src.height - 1);
                    d[y * dest.width + x] = s[sy * src.width + sx];
                }
        }
        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, Vector2.one, Vector2.zero); }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            var target = dest ?? RenderTexture.active;
            if (target != null) Copy(source, target, scale, offset);
        }
        /// <summary>
        /// The material and pass are ignored here, so this is a plain scaled copy. Unity renders
        /// the copy through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { Blit(source, dest); }
        public static void Blit(Texture source, Material mat, int pass = -1) { Blit(source, (RenderTexture)null); }
        public static bool ConvertTexture(Texture src, Texture dst) { Copy(src, dst, Vector2.one, Vector2.zero); return true; }
    }
}
