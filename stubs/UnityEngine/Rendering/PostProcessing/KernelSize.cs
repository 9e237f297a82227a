// Stands in for Post Processing Stack v2's KernelSize.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum KernelSize
    {
        Small,
        Medium,
        Large,
        VeryLarge
    }
}
