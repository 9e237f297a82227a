// Stands in for Vuplex 3D WebView's static Web class (settings shared by all web views).
namespace Vuplex.WebView
{
    public static class Web
    {
        public static bool MobileUserAgent { get; private set; }

        public static void SetUserAgent(bool mobile)
        {
            MobileUserAgent = mobile;
        }
    }
}
