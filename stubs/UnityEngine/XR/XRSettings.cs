// Stand-in for UnityEngine.XR.XRSettings: no headset; settings kept.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static string loadedDeviceName { get; private set; } = "";
        public static int eyeTextureWidth { get; set; } = 1440;
        public static int eyeTextureHeight { get; set; } = 1600;
        /// <summary>
        /// Set at once here; Unity loads the device next frame.
        /// </summary>
        public static void LoadDeviceByName(string deviceName) { loadedDeviceName = deviceName ?? ""; }
        public static void LoadDeviceByName(string[] prioritizedDeviceNameList) { loadedDeviceName = prioritizedDeviceNameList != null && prioritizedDeviceNameList.Length > 0 ? prioritizedDeviceNameList[0] : ""; }
    }
}
