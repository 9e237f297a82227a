// Stands in for Vuplex 3D WebView's CanvasWebViewPrefab (a web view on a UI canvas).
namespace Vuplex.WebView
{
    public class CanvasWebViewPrefab : BaseWebViewPrefab
    {
    }
}
