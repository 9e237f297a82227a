// Stands in for Post Processing Stack v2's Grain effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class Grain : PostProcessEffectSettings
    {
        public BoolParameter colored = new BoolParameter();
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter size = new FloatParameter();
        public FloatParameter lumContrib = new FloatParameter();
    }
}
