// Stands in for Post Processing Stack v2's SMAA settings (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality { Low, Medium, High }

        public Quality quality = Quality.High;
    }
}
