// Stands in for Vuplex 3D WebView's KeyModifier flags.
namespace Vuplex.WebView
{
    [System.Flags]
    public enum KeyModifier
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Meta = 8
    }
}
