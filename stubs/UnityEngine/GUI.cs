// Stand-in for UnityEngine.GUI / GUILayout (immediate-mode debug GUI): nothing is drawn and nothing is clicked, so
// controls hand back the values they were given. GUIUtility.systemCopyBuffer is a kept clipboard.
namespace UnityEngine
{
    /// <summary>
    /// These can be called from anywhere here. Unity throws ArgumentException when a GUI function
    /// runs outside OnGUI.
    /// </summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) { return false; }
        public static string TextField(Rect position, string text) { return text; }
        public static string TextField(Rect position, string text, int maxLength) { return text; }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }
        /// <summary>
        /// Begin and End calls keep no stack here, so unmatched pairs go unnoticed. Unity reports
        /// an error for them.
        /// </summary>
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
    }

    public sealed class GUILayoutOption { }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
