// Stand-in for UnityEngine.UI.LayoutUtility and LayoutRebuilder: sizes read from the element's layout
// components (highest priority wins, as the engine does); a rebuild lays out the groups below the root.
using System.Linq;

namespace UnityEngine.UI
{
    public static class LayoutUtility
    {
        public static float GetLayoutProperty(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0f;
            float best = defaultValue;
            int priority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                float v = property(e);
                if (v < 0f) continue;
                if (e.layoutPriority > priority) { priority = e.layoutPriority; best = v; }
                else if (e.layoutPriority == priority && v > best) best = v;
            }
            return best;
        }
        public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0f); }
        public static float GetMinHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.minHeight, 0f); }
        public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0f)); }
        public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0f)); }
        public static float GetFlexibleWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleWidth, 0f); }
        public static float GetFlexibleHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleHeight, 0f); }
        public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
        public static float GetFlexibleSize(RectTransform rect, int axis) { return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect); }
    }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            // Sizes are gathered children first; then each controller places its children, parents first.
            var elements = layoutRoot.GetComponentsInChildren<ILayoutElement>().Where(e => !(e is Behaviour b) || b.isActiveAndEnabled).Reverse().ToArray();
            // Unity walks down only through rects that hold an active layout group (for sizes) or
            // an active controller (for placing), and it runs a rect's self-controllers before its
            // other controllers; this stub uses every active element and controller below the
            // root, in hierarchy order.
            var controllers = layoutRoot.GetComponentsInChildren<ILayoutController>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToArray();
            foreach (var e in elements) e.CalculateLayoutInputHorizontal();
            foreach (var c in controllers) c.SetLayoutHorizontal();
            foreach (var e in elements) e.CalculateLayoutInputVertical();
            foreach (var c in controllers) c.SetLayoutVertical();
        }
    }
}
