// Stand-in for UnityEngine.UI.LayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup and GridLayoutGroup: they place
// their active children (by the children's preferred sizes, padding, spacing and alignment) when the layout is
// rebuilt and after each frame's updates.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        private RectOffset pad = new RectOffset();
        public RectOffset padding { get { return pad; } set { pad = value ?? new RectOffset(); } }
        public TextAnchor childAlignment { get; set; }
        protected RectTransform rectTransform { get { return transform as RectTransform; } }
        protected List<RectTransform> rectChildren
        {
            get
            {
                var l = new List<RectTransform>();
                foreach (Transform t in transform)
                    if (t is RectTransform r && t.gameObject.activeInHierarchy && !r.GetComponents<ILayoutIgnorer>().Any(i => i.ignoreLayout)) l.Add(r);
                return l;
            }
        }
        protected float[] total = new float[6];
        public virtual float minWidth { get { return total[0]; } }
        public virtual float preferredWidth { get { return total[1]; } }
        public virtual float flexibleWidth { get { return total[2]; } }
        public virtual float minHeight { get { return total[3]; } }
        public virtual float preferredHeight { get { return total[4]; } }
        public virtual float flexibleHeight { get { return total[5]; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            total[axis * 3] = totalMin; total[axis * 3 + 1] = totalPreferred; total[axis * 3 + 2] = totalFlexible;
        }
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? pad.horizontal : pad.vertical);
            float available = rectTransform.rect.size[axis];
            float surplus = available - required;
            int a = (int)childAlignment;
            float align = axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
            return (axis == 0 ? pad.left : pad.top) + surplus * align;
        }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect != null) rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect != null) rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, rect.rect.size[axis]);
        }
        public void Rebuild()
        {
            // Rebuilds only this group; Unity's rebuilder first computes nested groups from the
            // leaves up, so here a child group's sizes may be stale.
            CalculateLayoutInputHorizontal(); SetLayoutHorizontal();
            CalculateLayoutInputVertical(); SetLayoutVertical();
        }
        protected virtual void LateUpdate() { Rebuild(); }
        /// <summary>
        /// Empty, unlike Unity, where it queues a layout rebuild; here LateUpdate rebuilds every
        /// frame.
        /// </summary>
        protected void SetDirty() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool reverseArrangement { get; set; }

        private float Size(RectTransform c, int axis, bool control, int which)
        {
            if (!control) return c.rect.size[axis];
            return which == 0 ? LayoutUtility.GetMinSize(c, axis) : which == 1 ? LayoutUtility.GetPreferredSize(c, axis) : LayoutUtility.GetFlexibleSize(c, axis);
        }
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float p = axis == 0 ? padding.horizontal : padding.vertical;
            bool control = axis == 0 ? childControlWidth : childControlHeight, along = (axis == 1) == isVertical;
            float min = p, pref = p, flex = 0f;
            var ch = rectChildren;
            foreach (var c in ch)
            {
                // Force expand adds no flexible size here; Unity counts each child's flexible size
                // as at least 1 then, so parents see this group as less flexible.
                float a = Size(c, axis, control, 0), b = Mathf.Max(a, Size(c, axis, control, 1)), f = control ? Size(c, axis, true, 2) : 0f;
                if (along) { min += a + spacing; pref += b + spacing; flex += f; }
                else { min = Mathf.Max(a + p, min); pref = Mathf.Max(b + p, pref); flex = Mathf.Max(f, flex); }
            }
            if (along && ch.Count > 0) { min -= spacing; pref -= spacing; }
            SetLayoutInputForAxis(min, Mathf.Max(min, pref), flex, axis);
        }
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool control = axis == 0 ? childControlWidth : childControlHeight, expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            var ch = rectChildren;
            if (reverseArrangement) ch.Reverse();
            if ((axis == 1) != isVertical)
            {
                float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (var c in ch)
                {
                    // Stretches to the inner size only with force expand; Unity also stretches a
                    // child whose own flexible size is above zero.
                    float s = control ? Mathf.Clamp(inner, LayoutUtility.GetMinSize(c, axis), Mathf.Max(LayoutUtility.GetPreferredSize(c, axis), expand ? inner : 0f)) : c.rect.size[axis];
                    float off = GetStartOffset(axis, s);
                    if (control) SetChildAlongAxis(c, axis, off, s); else SetChildAlongAxis(c, axis, off);
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float prefTotal = total[axis * 3 + 1], surplus = size - prefTotal;
            if (surplus > 0f && !(expand || total[axis * 3 + 2] > 0f)) pos = GetStartOffset(axis, prefTotal - (axis == 0 ? padding.horizontal : padding.vertical));
            float flexTotal = 0f;
            foreach (var c in ch) flexTotal += control ? Mathf.Max(LayoutUtility.GetFlexibleSize(c, axis), expand ? 1f : 0f) : (expand ? 1f : 0f);
            foreach (var c in ch)
            {
                // Children never shrink below preferred; Unity interpolates between min and
                // preferred when the group is short of room, but here they overflow.
                float s = control ? Mathf.Max(LayoutUtility.GetMinSize(c, axis), LayoutUtility.GetPreferredSize(c, axis)) : c.rect.size[axis];
                float f = control ? Mathf.Max(LayoutUtility.GetFlexibleSize(c, axis), expand ? 1f : 0f) : (expand ? 1f : 0f);
                if (surplus > 0f && flexTotal > 0f) s += surplus * f / flexTotal;
                if (control) SetChildAlongAxis(c, axis, pos, s); else SetChildAlongAxis(c, axis, pos);
                pos += s + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        private int Columns(int n)
        {
            if (constraint == Constraint.FixedColumnCount) return Mathf.Max(1, constraintCount);
            if (constraint == Constraint.FixedRowCount) return Mathf.Max(1, Mathf.CeilToInt(n / (float)Mathf.Max(1, constraintCount)));
            float w = rectTransform.rect.width - padding.horizontal + spacing.x + 0.001f;
            return Mathf.Max(1, Mathf.FloorToInt(w / (cellSize.x + spacing.x)));
        }
        public override void CalculateLayoutInputHorizontal()
        {
            // Flexible mode reports the columns that fit the current width as both min and
            // preferred; Unity uses one column and ceil(sqrt(child count)) columns.
            int cols = Columns(rectChildren.Count);
            float pref = padding.horizontal + (cellSize.x + spacing.x) * cols - spacing.x;
            SetLayoutInputForAxis(pref, pref, -1f, 0);
        }
        public override void CalculateLayoutInputVertical()
        {
            int n = rectChildren.Count, rows = Mathf.CeilToInt(n / (float)Columns(n));
            float h = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(h, h, -1f, 1);
        }
        public override void SetLayoutHorizontal() { Place(0); }
        public override void SetLayoutVertical() { Place(1); }
        private void Place(int axis)
        {
            var ch = rectChildren;
            int cols = Columns(ch.Count), rows = Mathf.Max(1, Mathf.CeilToInt(ch.Count / (float)cols));
            if (startAxis == Axis.Vertical) { rows = constraint == Constraint.FixedRowCount ? Mathf.Max(1, constraintCount) : rows; cols = Mathf.CeilToInt(ch.Count / (float)rows); }
            // Every column is counted even when fewer children fill the row; Unity clamps the
            // column count to the child count, so with centred alignment two cells in room for
            // five columns sit off centre here.
            float start = GetStartOffset(axis, axis == 0 ? cols * (cellSize.x + spacing.x) - spacing.x : rows * (cellSize.y + spacing.y) - spacing.y);
            for (int i = 0; i < ch.Count; i++)
            {
                int x = startAxis == Axis.Horizontal ? i % cols : i / rows, y = startAxis == Axis.Horizontal ? i / cols : i % rows;
                if ((int)startCorner % 2 == 1) x = cols - 1 - x;
                if ((int)startCorner / 2 == 1) y = rows - 1 - y;
                SetChildAlongAxis(ch[i], axis, start + (axis == 0 ? x * (cellSize.x + spacing.x) : y * (cellSize.y + spacing.y)), cellSize[axis]);
            }
        }
    }
}
