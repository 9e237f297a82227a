// Stands in for AR Foundation's ARPointCloudManager (a device: plain; with no AR camera it sees no
// points, so pointCloudsChanged is not raised).
using System;
using System.Collections.Generic;

namespace UnityEngine.XR.ARFoundation
{
    public class ARPointCloudManager : MonoBehaviour
    {
        public event Action<ARPointCloudChangedEventArgs> pointCloudsChanged;

        public List<ARPointCloud> trackables { get; } = new List<ARPointCloud>();

        public void SetTrackablesActive(bool active)
        {
            foreach (var cloud in trackables) cloud.gameObject.SetActive(active);
        }
    }
}
