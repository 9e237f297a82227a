// Stands in for Post Processing Stack v2's VignetteMode.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum VignetteMode
    {
        Classic,
        Masked
    }
}
