// Stands in for AR Foundation's ARPointCloudManager (a device: plain; with no AR camera it sees no
// points, so pointCloudsChanged is not raised).
using System;

namespace UnityEngine.XR.ARFoundation
{
    public class ARPointCloudManager : MonoBehaviour
    {
        public event Action<ARPointCloudChangedEventArgs> pointCloudsChanged;
    }
}
