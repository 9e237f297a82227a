// Stands in for AR Foundation's ARPlaneManager (a device: plain; this machine has no AR camera).
namespace UnityEngine.XR.ARFoundation
{
    public class ARPlaneManager : MonoBehaviour
    {
    }
}
