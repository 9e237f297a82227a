// Stand-in for UnityEngine.Experimental.Rendering.DefaultFormat (the platform's default texture format family).
namespace UnityEngine.Experimental.Rendering
{
    public enum DefaultFormat { LDR = 0, HDR = 1 }
}
