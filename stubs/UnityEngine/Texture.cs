// Stand-in for UnityEngine.Texture: size and sampling settings, kept.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        /// <summary>
        /// Fixed at 1 unless overridden; Unity reports the actual mip count.
        /// </summary>
        public virtual int mipmapCount { get { return 1; } }
        public virtual bool isReadable { get { return true; } }
        public uint updateCount { get; protected set; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
}
