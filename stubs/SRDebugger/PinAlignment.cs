// Stands in for SRDebugger's PinAlignment (where the trigger sits on the screen).
namespace SRDebugger
{
    public enum PinAlignment
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        CenterLeft,
        CenterRight,
        TopCenter,
        BottomCenter
    }
}
