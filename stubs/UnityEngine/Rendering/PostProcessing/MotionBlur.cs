// Stands in for Post Processing Stack v2's MotionBlur effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class MotionBlur : PostProcessEffectSettings
    {
        public FloatParameter shutterAngle = new FloatParameter();
        public IntParameter sampleCount = new IntParameter();
    }
}
