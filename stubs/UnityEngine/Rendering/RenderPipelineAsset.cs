// Stand-in for UnityEngine.Rendering.RenderPipelineAsset: a settings asset, kept.
namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }
}
