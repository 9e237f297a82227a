// Stand-in for UnityEngine.RectTransform: anchors, pivot and size of a UI element. The rect follows the parent's
// rect through the anchors; anchoredPosition is read from and written to the local position.
namespace UnityEngine
{
    /// <summary>
    /// Unity's RectTransform also has anchoredPosition3D, GetLocalCorners and GetWorldCorners,
    /// which this stub lacks.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        private Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f);

        private Rect ParentRect { get { return parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }
        private Vector2 AnchorRef
        {
            get
            {
                var pr = ParentRect;
                return pr.min + Vector2.Scale(pr.size, aMin + Vector2.Scale(aMax - aMin, piv));
            }
        }
        public Vector2 anchorMin { get { return aMin; } set { if (aMin == value) return; Vector2 ap = anchoredPosition; aMin = value; anchoredPosition = ap; Changed(); } }
        public Vector2 anchorMax { get { return aMax; } set { if (aMax == value) return; Vector2 ap = anchoredPosition; aMax = value; anchoredPosition = ap; Changed(); } }
        public Vector2 pivot { get { return piv; } set { if (piv == value) return; Vector2 ap = anchoredPosition; piv = value; anchoredPosition = ap; Changed(); } }
        public Vector2 sizeDelta { get { return size; } set { if (size == value) return; Vector2 ap = anchoredPosition; size = value; anchoredPosition = ap; Changed(); } }
        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorRef; }
            set { Vector2 p = AnchorRef + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(size, piv); }
            set { Vector2 d = value - offsetMin; size -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(size, Vector2.one - piv); }
            set { Vector2 d = value - offsetMax; size += d; anchoredPosition += Vector2.Scale(d, piv); }
        }
        public Rect rect
        {
            get
            {
                Vector2 s = Vector2.Scale(ParentRect.size, aMax - aMin) + size;
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }

        /// <summary>
        /// Here only UIBehaviour components hear OnRectTransformDimensionsChange, and only when
        /// this object's own setters run. Unity also tells any MonoBehaviour, and it sends the
        /// message when a parent's resize changes a child's rect.
        /// </summary>
        private void Changed()
        {
            foreach (var c in gameObject != null ? gameObject.GetComponents<EventSystems.UIBehaviour>() : new EventSystems.UIBehaviour[0])
                EngineLoop.SendPlain(c, "OnRectTransformDimensionsChange");
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 s = sizeDelta;
            s[i] = size - ParentRect.size[i] * (aMax[i] - aMin[i]);
            sizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 a = anchorMin, b = anchorMax;
            a[axis] = b[axis] = end ? 1f : 0f;
            aMin = a; aMax = b;
            Vector2 s = sizeDelta; s[axis] = size; this.size = s;
            Vector2 p = anchoredPosition;
            p[axis] = end ? -inset - size * (1f - piv[axis]) : inset + size * piv[axis];
            anchoredPosition = p;
            Changed();
        }
    }
}
