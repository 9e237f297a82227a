// Stands in for AR Foundation's ARTrackedImage (a marker image found in the camera's view).
using UnityEngine.XR.ARSubsystems;

namespace UnityEngine.XR.ARFoundation
{
    public class ARTrackedImage : MonoBehaviour
    {
        public TrackingState trackingState { get; set; }
        public XRReferenceImage referenceImage { get; set; }
    }
}
