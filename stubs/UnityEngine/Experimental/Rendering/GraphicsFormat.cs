// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat and TextureCreationFlags.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 4, R8_UNorm = 5, R8G8B8_UNorm = 7, R8G8B8A8_UNorm = 8, B8G8R8A8_UNorm = 88, B8G8R8A8_SRGB = 87 }

    [System.Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1, Crunch = 64 }
}
