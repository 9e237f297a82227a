// Stand-in for UnityEngine.Texture: size and sampling settings, kept.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public TextureWrapMode wrapModeU { get { return wrapMode; } set { wrapMode = value; } }
        public TextureWrapMode wrapModeV { get { return wrapMode; } set { wrapMode = value; } }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual int mipmapCount { get { return 1; } }
        public virtual bool isReadable { get { return true; } }
        public Vector2 texelSize { get { return new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f); } }
        public System.IntPtr GetNativeTexturePtr() { return System.IntPtr.Zero; }
        public uint updateCount { get; protected set; }
        public void IncrementUpdateCount() { updateCount++; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
}
