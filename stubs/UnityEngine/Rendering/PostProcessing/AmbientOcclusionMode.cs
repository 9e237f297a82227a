// Stands in for Post Processing Stack v2's AmbientOcclusionMode.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum AmbientOcclusionMode
    {
        ScalableAmbientObscurance,
        MultiScaleVolumetricObscurance
    }
}
