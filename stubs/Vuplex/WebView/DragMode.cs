// Stands in for Vuplex 3D WebView's DragMode.
namespace Vuplex.WebView
{
    public enum DragMode
    {
        DragToScroll,
        DragWithinPage,
        Disabled
    }
}
