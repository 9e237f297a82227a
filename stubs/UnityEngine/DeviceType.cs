// Stand-in for UnityEngine.DeviceType (Unity engine device kind).
namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
}
