// Stands in for Vuplex 3D WebView's WebViewPrefab (a web view in the 3D world).
namespace Vuplex.WebView
{
    public class WebViewPrefab : BaseWebViewPrefab
    {
    }
}
