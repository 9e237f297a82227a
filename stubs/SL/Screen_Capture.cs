// Stands in for screen_capture_lite's SL.Screen_Capture (a device: plain). This machine has no
// display, so it lists no monitors or windows, and a capture of none delivers no frames; a test may
// set the monitors and windows open (Monitors, Windows), and a capture started then delivers one
// black frame of each source it asks for that is still open.
using System;
using System.Runtime.InteropServices;

namespace SL
{
    public static class Screen_Capture
    {
        public struct Point : IEquatable<Point>
        {
            public int x, y;

            public bool Equals(Point other) { return x == other.x && y == other.y; }
            public override bool Equals(object obj) { return obj is Point p && Equals(p); }
            public override int GetHashCode() { return x * 397 ^ y; }
            public static bool operator ==(Point a, Point b) { return a.Equals(b); }
            public static bool operator !=(Point a, Point b) { return !a.Equals(b); }
        }

        public struct ImageRect
        {
            public int width, height;
        }

        public class Monitor
        {
            public int Id, Index, Width, Height, OffsetX, OffsetY;
            public string Name;
        }

        public class Window
        {
            public ulong Handle;
            public string Name;
            public Point Size, Position;
        }

        public class MousePoint
        {
            public Point Position;
        }

        public class Image
        {
            public ImageRect Bounds;
            public IntPtr Data;
        }

        public delegate Monitor[] MonitorCallback();
        public delegate Window[] WindowCallback();

        public class CaptureConfiguration
        {
            internal Func<Array> Sources;
            internal Delegate OnFrame, OnMouse;

            public static CaptureConfiguration CreateCaptureConfiguration(MonitorCallback monitors) { return new CaptureConfiguration { Sources = () => monitors() }; }
            public static CaptureConfiguration CreateCaptureConfiguration(WindowCallback windows) { return new CaptureConfiguration { Sources = () => windows() }; }
        }

        public class ScreenCaptureManager : IDisposable
        {
            internal CaptureConfiguration Configuration;

            public int FrameChangeInterval { get; private set; }
            public int MouseChangeInterval { get; private set; }
            public bool Disposed { get; private set; }

            /// <summary>
            /// These intervals are only stored here, and Dispose only sets a flag; in
            /// screen_capture_lite the intervals set how often frames and mouse moves are captured.
            /// </summary>
            public void setFrameChangeInterval(int milliseconds) { FrameChangeInterval = milliseconds; }
            public void setMouseChangeInterval(int milliseconds) { MouseChangeInterval = milliseconds; }
            public void Dispose() { Disposed = true; }
        }

        public static Monitor[] Monitors = new Monitor[0];
        public static Window[] Windows = new Window[0];

        public static Monitor[] GetMonitors() { return Monitors; }
        public static Window[] GetWindows() { return Windows; }

        public static void onNewFrame(CaptureConfiguration config, Action<Image, Monitor> callback) { config.OnFrame = callback; }
        public static void onNewFrame(CaptureConfiguration config, Action<Image, Window> callback) { config.OnFrame = callback; }
        public static void onMouseChanged(CaptureConfiguration config, Action<Image, MousePoint> callback) { config.OnMouse = callback; }

        /// <summary>
        /// Frames come once, on the calling thread before this returns, and each buffer is freed as
        /// its callback returns; screen_capture_lite keeps capturing on its own threads until the
        /// manager is disposed.
        /// </summary>
        public static ScreenCaptureManager start_capturing(CaptureConfiguration config)
        {
            foreach (object source in config.Sources())
            {
                var bounds = source is Monitor m ? new ImageRect { width = m.Width, height = m.Height } : new ImageRect { width = ((Window)source).Size.x, height = ((Window)source).Size.y };
                if (Array.IndexOf(Monitors, source) < 0 && Array.IndexOf(Windows, source) < 0) continue;
                IntPtr data = Marshal.AllocHGlobal(bounds.width * bounds.height * 4);
                Marshal.Copy(new byte[bounds.width * bounds.height * 4], 0, data, bounds.width * bounds.height * 4);
                try { config.OnFrame?.DynamicInvoke(new Image { Bounds = bounds, Data = data }, source); }
                finally { Marshal.FreeHGlobal(data); }
            }
            return new ScreenCaptureManager { Configuration = config };
        }
    }
}
