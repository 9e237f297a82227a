// Stand-in for UnityEngine.GL: immediate-mode drawing; state kept, nothing drawn.
namespace UnityEngine
{
    public static class GL
    {
        public const int QUADS = 7;
        public static bool invertCulling { get; set; }
        // Clears the active render target's pixels to the colour, as a clear does.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            var rt = RenderTexture.active;
            if (clearColor && rt != null) { Color32 c = backgroundColor; for (int i = 0; i < rt.pixels.Length; i++) rt.pixels[i] = c; }
        }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void Flush() { }
    }
}
