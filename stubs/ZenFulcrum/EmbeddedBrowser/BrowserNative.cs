// Stands in for ZenFulcrum Embedded Browser's BrowserNative (its frame commands).
namespace ZenFulcrum.EmbeddedBrowser
{
    public static class BrowserNative
    {
        public enum FrameCommand
        {
            Undo,
            Redo,
            Cut,
            Copy,
            Paste,
            Delete,
            SelectAll,
            ViewSource
        }
    }
}
