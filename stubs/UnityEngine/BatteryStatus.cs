// Stand-in for UnityEngine.BatteryStatus (Unity engine battery state).
namespace UnityEngine
{
    public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }
}
