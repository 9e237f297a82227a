// Stands in for AR Foundation's ARSessionOrigin: the origin of AR space and its camera.
namespace UnityEngine.XR.ARFoundation
{
    public class ARSessionOrigin : MonoBehaviour
    {
        public Camera camera;
    }
}
