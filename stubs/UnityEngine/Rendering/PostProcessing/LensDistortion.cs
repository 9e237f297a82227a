// Stands in for Post Processing Stack v2's LensDistortion effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class LensDistortion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter intensityX = new FloatParameter();
        public FloatParameter intensityY = new FloatParameter();
        public FloatParameter centerX = new FloatParameter();
        public FloatParameter centerY = new FloatParameter();
        public FloatParameter scale = new FloatParameter();
    }
}
