// Stand-in for UnityEngine.UI.ContentSizeFitter: sizes its rect to the layout's min or preferred size.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
        private void Fit(int axis, FitMode mode)
        {
            var rt = transform as RectTransform;
            if (mode == FitMode.Unconstrained || rt == null) return;
            foreach (var g in GetComponents<LayoutGroup>()) { if (axis == 0) g.CalculateLayoutInputHorizontal(); else g.CalculateLayoutInputVertical(); }
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis));
        }
        public virtual void SetLayoutHorizontal() { Fit(0, horizontalFit); }
        public virtual void SetLayoutVertical() { Fit(1, verticalFit); }
        /// <summary>
        /// This stub refits both axes every frame, while Unity fits only when a layout rebuild
        /// calls the SetLayout methods.
        /// </summary>
        protected virtual void LateUpdate() { SetLayoutHorizontal(); SetLayoutVertical(); }
    }
}
