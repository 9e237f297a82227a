// Stands in for Post Processing Stack v2's EyeAdaptation.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum EyeAdaptation
    {
        Progressive,
        Fixed
    }
}
