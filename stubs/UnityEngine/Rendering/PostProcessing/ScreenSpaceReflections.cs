// Stands in for Post Processing Stack v2's ScreenSpaceReflections effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class ScreenSpaceReflections : PostProcessEffectSettings
    {
        public ScreenSpaceReflectionPresetParameter preset = new ScreenSpaceReflectionPresetParameter();
        public FloatParameter maximumMarchDistance = new FloatParameter();
        public FloatParameter distanceFade = new FloatParameter();
        public FloatParameter vignette = new FloatParameter();
    }
}
