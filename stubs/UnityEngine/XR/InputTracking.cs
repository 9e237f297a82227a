// Stand-in for UnityEngine.XR.InputTracking, XRNode and InputDeviceRole: no tracked device; node poses are kept
// as set (SetLocalPose) and read back.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class InputTracking
    {
        private static readonly Dictionary<XRNode, (Vector3 p, Quaternion r)> poses = new Dictionary<XRNode, (Vector3, Quaternion)>();
        public static event System.Action trackingRecentered;
        public static Vector3 GetLocalPosition(XRNode node) { return poses.TryGetValue(node, out var p) ? p.p : Vector3.zero; }
        public static void Recenter() { poses.Clear(); trackingRecentered?.Invoke(); }
    }

    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }
    public enum InputDeviceRole { Unknown, Generic, LeftHanded, RightHanded, GameController, TrackingReference, HardwareTracker, LegacyController }
}
