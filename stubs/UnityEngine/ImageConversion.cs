// Stand-in for UnityEngine.ImageConversion: the Texture2D codec calls as static/extension methods.
namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false) { return tex.LoadImage(data, markNonReadable); }
        public static byte[] EncodeToPNG(this Texture2D tex) { return tex.EncodeToPNG(); }
        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75) { return tex.EncodeToJPG(quality); }
        /// <summary>
        /// rowBytes is ignored here, and any format other than R8G8B8_UNorm is read as RGBA32.
        /// Unity honours both.
        /// </summary>
        public static byte[] EncodeArrayToPNG(System.Array array, Experimental.Rendering.GraphicsFormat format, uint width, uint height, uint rowBytes = 0)
        {
            var t = new Texture2D((int)width, (int)height, format == Experimental.Rendering.GraphicsFormat.R8G8B8_UNorm ? TextureFormat.RGB24 : TextureFormat.RGBA32, false);
            t.LoadRawTextureData((byte[])array);
            return t.EncodeToPNG();
        }
    }
}
