// Stands in for Post Processing Stack v2's DepthOfField effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter();
        public FloatParameter aperture = new FloatParameter();
        public FloatParameter focalLength = new FloatParameter();
        public KernelSizeParameter kernelSize = new KernelSizeParameter();
    }
}
