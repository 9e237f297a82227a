// Stands in for AR Foundation's XRReferenceImageLibrary asset.
using System.Collections.Generic;

namespace UnityEngine.XR.ARSubsystems
{
    public class XRReferenceImageLibrary : ScriptableObject, IReferenceImageLibrary
    {
        public List<XRReferenceImage> images = new List<XRReferenceImage>();

        public int count { get { return images.Count; } }
    }
}
