// Stands in for Post Processing Stack v2's PostProcessVolume (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
        public float weight = 1f;
        public float priority;

        private void Awake()
        {
            if (profile == null) profile = ScriptableObject.CreateInstance<PostProcessProfile>();
        }
    }
}
