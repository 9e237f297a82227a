// Stand-in for UnityEngine.TextGenerator (counts and sizes estimated from the string) and the text wrap modes.
namespace UnityEngine
{
    public class TextGenerator
    {
        private readonly string text;
        private readonly int size;
        private readonly float spacing;
        internal TextGenerator(string text, int size, float spacing) { this.text = text ?? ""; this.size = size; this.spacing = spacing; }
        public float GetPreferredWidth(string s, TextGenerationSettings settings) { return (s ?? "").Length * size * 0.6f; }
        public float GetPreferredHeight(string s, TextGenerationSettings settings) { return (s ?? "").Split('\n').Length * size * spacing * 1.15f; }
    }

    public struct TextGenerationSettings { }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}
