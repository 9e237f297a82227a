// Stands in for Post Processing Stack v2's ScreenSpaceReflectionPreset.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum ScreenSpaceReflectionPreset
    {
        Lower,
        Low,
        Medium,
        High,
        Higher,
        Ultra,
        Overkill,
        Custom
    }
}
