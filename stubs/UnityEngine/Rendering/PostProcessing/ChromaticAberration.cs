// Stands in for Post Processing Stack v2's ChromaticAberration effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
        public BoolParameter fastMode = new BoolParameter();
    }
}
