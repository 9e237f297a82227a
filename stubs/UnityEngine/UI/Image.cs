// Stand-in for UnityEngine.UI.Image: keeps its sprite and fill settings.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        private Sprite spr, overrideSpr;
        private float fill = 1f;
        public Sprite sprite { get { return spr; } set { if (spr != value) { spr = value; SetAllDirty(); } } }
        public Sprite overrideSprite { get { return overrideSpr != null ? overrideSpr : spr; } set { overrideSpr = value; } }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }
        /// <summary>
        /// This stub divides by a fixed 100, while Unity divides by the canvas's
        /// referencePixelsPerUnit.
        /// </summary>
        public float pixelsPerUnit { get { return overrideSprite != null ? overrideSprite.pixelsPerUnit / 100f : 1f; } }
        public override void SetNativeSize()
        {
            if (overrideSprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(overrideSprite.rect.width, overrideSprite.rect.height) / pixelsPerUnit;
        }
        /// <summary>
        /// This stub ignores the image type, while Unity reports only the border size for Sliced
        /// and Tiled images.
        /// </summary>
        public virtual float preferredWidth { get { return overrideSprite != null ? overrideSprite.rect.width / pixelsPerUnit : 0f; } }
        public virtual float preferredHeight { get { return overrideSprite != null ? overrideSprite.rect.height / pixelsPerUnit : 0f; } }
        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }
}
