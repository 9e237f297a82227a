// Stands in for AR Foundation's TrackingState.
namespace UnityEngine.XR.ARSubsystems
{
    public enum TrackingState
    {
        None,
        Limited,
        Tracking
    }
}
