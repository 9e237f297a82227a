// Stands in for Vuplex 3D WebView's ProgressChangeType.
namespace Vuplex.WebView
{
    public enum ProgressChangeType
    {
        Started,
        Finished,
        Failed,
        Updated
    }
}
