// Stand-in for UnityEngine.WebCamTexture and WebCamDevice: the device list is what a caller sets (none by default: no
// camera attached); a texture "plays" a black frame of the requested size, or the picture FrameSource gives (what a camera would see).
namespace UnityEngine
{
    public class WebCamTexture : Texture
    {
        private Color32[] frame;
        public WebCamTexture() : this("", 640, 480, 30) { }
        public WebCamTexture(string deviceName) : this(deviceName, 640, 480, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this("", requestedWidth, requestedHeight, requestedFPS) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName, requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName; this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; this.requestedFPS = requestedFPS;
        }
        static WebCamDevice[] s_devices = new WebCamDevice[0];
        /// <summary>The attached cameras; a caller sets them (a plain device: a name).</summary>
        public static WebCamDevice[] devices { get { return (WebCamDevice[])s_devices.Clone(); } set { s_devices = value ?? new WebCamDevice[0]; } }
        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>A played texture has a new frame every frame.</summary>
        public bool didUpdateThisFrame { get { return isPlaying; } }
        public bool videoVerticallyMirrored { get { return false; } }
        public override int width { get { return isPlaying ? requestedWidth : 16; } set { } }
        public override int height { get { return isPlaying ? requestedHeight : 16; } set { } }
        /// <summary>The picture a played texture shows (device name, width, height); null: black.</summary>
        public static System.Func<string, int, int, Color32[]> FrameSource;
        public void Play() { isPlaying = true; frame = FrameSource?.Invoke(deviceName, requestedWidth, requestedHeight) ?? new Color32[requestedWidth * requestedHeight]; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
        public Color32[] GetPixels32(Color32[] colors = null)
        {
            var f = frame ?? new Color32[width * height];
            if (colors == null || colors.Length != f.Length) return (Color32[])f.Clone();
            System.Array.Copy(f, colors, f.Length);
            return colors;
        }
        public Color[] GetPixels() { var p = GetPixels32(); var c = new Color[p.Length]; for (int i = 0; i < p.Length; i++) c[i] = p[i]; return c; }
        public Color GetPixel(int x, int y) { return Color.black; }
    }

    public struct WebCamDevice
    {
        public string name { get; set; }
        public WebCamKind kind { get; set; }
    }

    public enum WebCamKind { WideAngle = 1, Telephoto = 2, ColorAndDepth = 3, UltraWideAngle = 4 }
}
