// Stands in for AR Foundation's ARAnchorManager (a device: plain; this machine has no AR camera).
namespace UnityEngine.XR.ARFoundation
{
    public class ARAnchorManager : MonoBehaviour
    {
    }
}
