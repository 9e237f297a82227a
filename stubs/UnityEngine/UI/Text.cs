// Stand-in for UnityEngine.UI.Text: keeps its string and style; preferred size estimated from the font size.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutElement
    {
        private string value = "";
        public virtual string text { get { return value; } set { this.value = value ?? ""; SetVerticesDirty(); } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public float lineSpacing { get; set; } = 1f;
        public float pixelsPerUnit { get { return 1f; } }
        public override Texture mainTexture { get { return font?.material?.mainTexture; } }

        private string Plain { get { return supportRichText ? System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", "") : text; } }
        private string[] Lines { get { return Plain.Split('\n'); } }
        /// <summary>
        /// Width is the longest line's character count × fontSize × 0.6, not the measured glyphs
        /// that Unity's text generator gives.
        /// </summary>
        public virtual float preferredWidth { get { float w = 0f; foreach (var l in Lines) w = Mathf.Max(w, l.Length * fontSize * 0.6f); return w; } }
        public virtual float preferredHeight { get { return Lines.Length * fontSize * lineSpacing * 1.15f; } }
        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }
}
