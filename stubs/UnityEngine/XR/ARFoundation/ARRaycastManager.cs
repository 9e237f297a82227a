// Stands in for AR Foundation's ARRaycastManager (a device: plain; this machine has no AR camera).
namespace UnityEngine.XR.ARFoundation
{
    public class ARRaycastManager : MonoBehaviour
    {
    }
}
