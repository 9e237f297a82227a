// Stands in for ZenFulcrum Embedded Browser's KeyAction.
namespace ZenFulcrum.EmbeddedBrowser
{
    public enum KeyAction
    {
        DOWN,
        UP,
        PRESS,
        PressAndRelease = PRESS
    }
}
