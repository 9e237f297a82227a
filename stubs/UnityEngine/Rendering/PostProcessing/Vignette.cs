// Stands in for Post Processing Stack v2's Vignette effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class Vignette : PostProcessEffectSettings
    {
        public VignetteModeParameter mode = new VignetteModeParameter();
        public ColorParameter color = new ColorParameter();
        public Vector2Parameter center = new Vector2Parameter();
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter smoothness = new FloatParameter();
        public FloatParameter roundness = new FloatParameter();
        public BoolParameter rounded = new BoolParameter();
    }
}
