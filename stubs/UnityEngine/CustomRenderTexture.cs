// Stand-in for UnityEngine.CustomRenderTexture: a render texture with its update settings; initialisation fills it
// with the initialisation colour or texture (no shader runs).
namespace UnityEngine
{
    public class CustomRenderTexture : RenderTexture
    {
        public CustomRenderTexture(int width, int height) : base(width, height, 0) { }
        public CustomRenderTexture(int width, int height, RenderTextureFormat format) : base(width, height, 0, format) { }
        public CustomRenderTexture(int width, int height, RenderTextureFormat format, RenderTextureReadWrite readWrite) : base(width, height, 0, format, readWrite) { }
        public Material material { get; set; }
        public Material initializationMaterial { get; set; }
        public Texture initializationTexture { get; set; }
        public Color initializationColor { get; set; } = Color.white;
        public CustomRenderTextureInitializationSource initializationSource { get; set; }
        public CustomRenderTextureUpdateMode initializationMode { get; set; } = CustomRenderTextureUpdateMode.OnLoad;
        public CustomRenderTextureUpdateMode updateMode { get; set; } = CustomRenderTextureUpdateMode.OnLoad;
        public bool doubleBuffered { get; set; }
        public int shaderPass { get; set; }
        public void Initialize()
        {
            if (initializationSource == CustomRenderTextureInitializationSource.TextureAndColor)
            {
                if (initializationTexture != null) Graphics.Blit(initializationTexture, this);
                else { Color32 c = initializationColor; for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }
            }
        }
        /// <summary>
        /// Does nothing here; in Unity it schedules count updates by the texture's material shader.
        /// </summary>
        public void Update(int count = 1) { }
    }

    public enum CustomRenderTextureInitializationSource { TextureAndColor, Material }
    public enum CustomRenderTextureUpdateMode { OnLoad, Realtime, OnDemand }
}
