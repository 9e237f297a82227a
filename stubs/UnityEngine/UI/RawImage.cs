// Stand-in for UnityEngine.UI.RawImage: keeps its texture and UV rect.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        private Texture tex;
        public Texture texture { get { return tex; } set { if (tex != value) { tex = value; SetAllDirty(); } } }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture { get { return tex; } }
        public override void SetNativeSize()
        {
            if (tex == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // Unity rounds each size to whole pixels, but this stub does not.
            rectTransform.sizeDelta = new Vector2(tex.width * uvRect.width, tex.height * uvRect.height);
        }
    }
}
