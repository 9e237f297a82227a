// Stands in for Post Processing Stack v2's TAA settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class TemporalAntialiasing
    {
        public float jitterSpread = 0.75f;
        public float sharpness = 0.25f;
        public float stationaryBlending = 0.95f;
        public float motionBlending = 0.85f;
    }
}
