// Stands in for Post Processing Stack v2's AmbientOcclusion effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public AmbientOcclusionModeParameter mode = new AmbientOcclusionModeParameter();
        public FloatParameter intensity = new FloatParameter();
        public ColorParameter color = new ColorParameter();
        public BoolParameter ambientOnly = new BoolParameter();
        public FloatParameter thicknessModifier = new FloatParameter();
    }
}
