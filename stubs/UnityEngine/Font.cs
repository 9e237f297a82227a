// Stand-in for UnityEngine.Font: a named font; no glyphs.
namespace UnityEngine
{
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        public bool dynamic { get { return true; } }
        public string[] fontNames { get; set; } = new string[0];
        public Material material { get; set; }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size, fontNames = new[] { fontname } }; }
        public static string[] GetOSInstalledFontNames() { return new string[0]; }
        public bool HasCharacter(char c) { return true; }
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
    }
}
