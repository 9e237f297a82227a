// Stands in for Vuplex 3D WebView's FocusedInputFieldType (under the names the code uses).
namespace Vuplex.WebView
{
    public enum FocusedInputFieldType
    {
        None,
        Input
    }
}
