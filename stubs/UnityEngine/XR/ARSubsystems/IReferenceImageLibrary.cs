// Stands in for AR Foundation's IReferenceImageLibrary (the images tracked as markers).
namespace UnityEngine.XR.ARSubsystems
{
    public interface IReferenceImageLibrary
    {
        int count { get; }
    }
}
