// Stands in for AR Foundation's ARPointCloudChangedEventArgs.
using System.Collections.Generic;

namespace UnityEngine.XR.ARFoundation
{
    public struct ARPointCloudChangedEventArgs
    {
        public List<ARPointCloud> added { get; set; }
        public List<ARPointCloud> updated { get; set; }
        public List<ARPointCloud> removed { get; set; }
    }
}
