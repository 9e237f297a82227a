// Stands in for Post Processing Stack v2's PostProcessLayer, the camera's post-processing switch (kept, not drawn).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
    }
}
