// Stands in for AR Foundation's ARTrackedImageManager (a device: plain; with no AR camera it finds
// no images, so trackedImagesChanged is not raised).
using System;
using UnityEngine.XR.ARSubsystems;

namespace UnityEngine.XR.ARFoundation
{
    public class ARTrackedImageManager : MonoBehaviour
    {
        public event Action<ARTrackedImagesChangedEventArgs> trackedImagesChanged;

        public IReferenceImageLibrary referenceLibrary { get; set; }
    }
}
