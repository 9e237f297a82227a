// Stands in for Post Processing Stack v2's AutoExposure effect settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class AutoExposure : PostProcessEffectSettings
    {
        public Vector2Parameter filtering = new Vector2Parameter();
        public FloatParameter minLuminance = new FloatParameter();
        public FloatParameter maxLuminance = new FloatParameter();
        public FloatParameter keyValue = new FloatParameter();
        public EyeAdaptationParameter eyeAdaptation = new EyeAdaptationParameter();
        public FloatParameter speedUp = new FloatParameter();
        public FloatParameter speedDown = new FloatParameter();
    }
}
