// Stands in for Post Processing Stack v2's Bloom effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter threshold = new FloatParameter();
        public FloatParameter softKnee = new FloatParameter();
        public FloatParameter clamp = new FloatParameter();
        public FloatParameter diffusion = new FloatParameter();
        public FloatParameter anamorphicRatio = new FloatParameter();
        public ColorParameter color = new ColorParameter();
        public BoolParameter fastMode = new BoolParameter();
    }
}
