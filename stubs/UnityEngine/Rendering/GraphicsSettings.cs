// Stand-in for UnityEngine.Rendering.GraphicsSettings: the active pipeline asset, kept.
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
    }
}
