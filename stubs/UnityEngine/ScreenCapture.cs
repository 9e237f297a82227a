// Stand-in for UnityEngine.ScreenCapture: nothing is drawn, so a capture is a black frame of the screen's size.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            var t = new Texture2D(Screen.width * superSize, Screen.height * superSize, TextureFormat.RGBA32, false);
            var black = new Color32[t.width * t.height];
            for (int i = 0; i < black.Length; i++) black[i] = new Color32(0, 0, 0, 255);
            t.SetPixels32(black);
            t.Apply();
            return t;
        }
    }
}
