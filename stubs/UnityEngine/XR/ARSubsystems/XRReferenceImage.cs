// Stands in for AR Foundation's XRReferenceImage (one marker image).
namespace UnityEngine.XR.ARSubsystems
{
    public struct XRReferenceImage
    {
        public string name;
    }
}
