// Stand-in for UnityEngine.TextMesh: keeps its text and style.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
    }

    public enum TextAlignment { Left, Center, Right }
}
