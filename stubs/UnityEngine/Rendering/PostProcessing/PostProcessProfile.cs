// Stands in for Post Processing Stack v2's PostProcessProfile: the effects of a volume.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool HasSettings<T>() where T : PostProcessEffectSettings
        {
            return settings.Any(s => s is T);
        }

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            return settings.OfType<T>().FirstOrDefault();
        }
    }
}
