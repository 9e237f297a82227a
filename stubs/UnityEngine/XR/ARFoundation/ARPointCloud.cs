// Stands in for AR Foundation's ARPointCloud (feature points seen by the AR camera).
using System;

namespace UnityEngine.XR.ARFoundation
{
    public class ARPointCloud : MonoBehaviour
    {
        public ReadOnlyMemory<Vector3>? positions { get; set; }
        public ReadOnlyMemory<ulong>? identifiers { get; set; }
        public bool destroyOnRemoval { get; set; } = true;
    }
}
