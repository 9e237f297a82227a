// Stands in for Post Processing Stack v2's PostProcessLayer, the camera's post-processing settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        public Antialiasing antialiasingMode;
        public FastApproximateAntialiasing fastApproximateAntialiasing = new FastApproximateAntialiasing();
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
    }
}
