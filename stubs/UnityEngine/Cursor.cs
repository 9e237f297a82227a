// Stand-in for UnityEngine.Cursor: keeps its state.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static Texture2D texture { get; private set; }
        /// <summary>
        /// Hotspot and mode are ignored; only the texture is kept.
        /// </summary>
        public static void SetCursor(Texture2D tex, Vector2 hotspot, CursorMode cursorMode) { texture = tex; }
    }

    public enum CursorMode { Auto, ForceSoftware }
}
