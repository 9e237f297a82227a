// Stands in for AR Foundation's ARTrackedImagesChangedEventArgs.
using System.Collections.Generic;

namespace UnityEngine.XR.ARFoundation
{
    public struct ARTrackedImagesChangedEventArgs
    {
        public List<ARTrackedImage> added { get; set; }
        public List<ARTrackedImage> updated { get; set; }
        public List<ARTrackedImage> removed { get; set; }
    }
}
