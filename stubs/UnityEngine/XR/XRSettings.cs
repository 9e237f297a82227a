// Stand-in for UnityEngine.XR.XRSettings: no headset; settings kept.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static bool isDeviceActive { get { return enabled && !string.IsNullOrEmpty(loadedDeviceName); } }
        public static string loadedDeviceName { get; private set; } = "";
        public static string[] supportedDevices { get; } = new string[0];
        public static int eyeTextureWidth { get; set; } = 1440;
        public static int eyeTextureHeight { get; set; } = 1600;
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        public static float renderViewportScale { get; set; } = 1f;
        public static bool showDeviceView { get; set; } = true;
        public static void LoadDeviceByName(string deviceName) { loadedDeviceName = deviceName ?? ""; }
        public static void LoadDeviceByName(string[] prioritizedDeviceNameList) { loadedDeviceName = prioritizedDeviceNameList != null && prioritizedDeviceNameList.Length > 0 ? prioritizedDeviceNameList[0] : ""; }
    }
}
