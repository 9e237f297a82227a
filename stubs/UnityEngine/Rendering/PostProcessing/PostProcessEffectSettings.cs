// Stands in for Post Processing Stack v2's PostProcessEffectSettings (one effect of a profile).
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true, overrideState = true };
    }
}
