// Stands in for Post Processing Stack v2's PostProcessLayer: a camera's post-processing settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>
    /// Holds a camera's post-processing choices only; unlike Post Processing Stack v2, no
    /// antialiasing or volume blending is rendered.
    /// </summary>
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing
        }

        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        public Antialiasing antialiasingMode;
        public FastApproximateAntialiasing fastApproximateAntialiasing = new FastApproximateAntialiasing();
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
    }

    public sealed class FastApproximateAntialiasing
    {
        public bool fastMode;
        public bool keepAlpha;
    }

    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality
        {
            Low,
            Medium,
            High
        }

        public Quality quality = Quality.High;
    }

    public sealed class TemporalAntialiasing
    {
        public float jitterSpread = 0.75f;
        public float sharpness = 0.25f;
        public float stationaryBlending = 0.95f;
        public float motionBlending = 0.85f;
    }
}
