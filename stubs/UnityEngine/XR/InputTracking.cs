// Stand-in for UnityEngine.XR.InputTracking, XRNode and InputDeviceRole: no tracked device, so every node
// sits at the origin.

namespace UnityEngine.XR
{
    public static class InputTracking
    {
        public static event System.Action trackingRecentered;
        public static Vector3 GetLocalPosition(XRNode node) { return Vector3.zero; }
        public static void Recenter() { trackingRecentered?.Invoke(); }
    }

    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }
    public enum InputDeviceRole { Unknown, Generic, LeftHanded, RightHanded, GameController, TrackingReference, HardwareTracker, LegacyController }
}
