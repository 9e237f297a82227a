// Stand-in for UnityEngine.UI.AspectRatioFitter: keeps its rect at the aspect ratio by the chosen mode.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        private AspectMode mode;
        private float ratio = 1f;
        public AspectMode aspectMode { get { return mode; } set { mode = value; Fit(); } }
        public float aspectRatio { get { return ratio; } set { ratio = value; Fit(); } }
        private void Fit()
        {
            var rt = transform as RectTransform;
            if (rt == null || !IsActive() || ratio <= 0f) return;
            switch (mode)
            {
                case AspectMode.WidthControlsHeight: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / ratio); break;
                case AspectMode.HeightControlsWidth: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * ratio); break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    if (!(rt.parent is RectTransform p)) break;
                    Vector2 ps = p.rect.size;
                    Vector2 s = new Vector2(ps.x, ps.x / ratio);
                    if ((s.y > ps.y) == (mode == AspectMode.FitInParent)) s = new Vector2(ps.y * ratio, ps.y);
                    rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = s - ps;
                    break;
            }
        }
        protected override void OnEnable() { Fit(); }
        /// <summary>
        /// In this stub a size change refits only the width-driven and height-driven modes, while
        /// Unity refits every mode on it, so here FitInParent and EnvelopeParent refit only on
        /// enable or when a property is set.
        /// </summary>
        protected override void OnRectTransformDimensionsChange() { if (mode == AspectMode.WidthControlsHeight || mode == AspectMode.HeightControlsWidth) Fit(); }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
}
