// Stand-in for UnityEngine.Screen: a window of a set size; settings kept.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
        /// <summary>
        /// refreshRate is always 60 here; Unity reports the display's actual rate.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
        /// <summary>
        /// The new size takes effect at once; in Unity it shows from the next frame.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
}
