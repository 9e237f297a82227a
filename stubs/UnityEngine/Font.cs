// Stand-in for UnityEngine.Font: a named font; no glyphs.
namespace UnityEngine
{
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        public bool dynamic { get { return true; } }
        public Material material { get; set; }
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
        // Glyph metrics estimated from the size: full width for wide (CJK) characters, 0.6 of it otherwise.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            int s = size > 0 ? size : fontSize;
            info = new CharacterInfo { index = ch, size = s, style = style, advance = ch >= 0x1100 ? s : (int)System.Math.Round(s * 0.6f) };
            return true;
        }
    }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance { get; set; }
    }
}
