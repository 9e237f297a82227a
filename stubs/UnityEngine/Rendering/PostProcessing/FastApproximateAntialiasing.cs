// Stands in for Post Processing Stack v2's FXAA settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class FastApproximateAntialiasing
    {
        public bool fastMode;
        public bool keepAlpha;
    }
}
