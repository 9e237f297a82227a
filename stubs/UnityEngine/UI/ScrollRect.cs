// Stand-in for UnityEngine.UI.ScrollRect: moves its content within the viewport; the normalized position follows
// the content's offset and raises onValueChanged; drags and scroll wheel move the content (no inertia).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutGroup
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [System.Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        private RectTransform view;
        // The serialized names Unity gives these, so a prefab sets them.
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private bool m_Horizontal = true, m_Vertical = true;
        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public RectTransform viewport { get { return view; } set { view = value; } }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { m_VerticalScrollbar?.onValueChanged.RemoveListener(SetVerticalNormalizedPosition); m_VerticalScrollbar = value; m_VerticalScrollbar?.onValueChanged.AddListener(SetVerticalNormalizedPosition); }
        }
        protected override void Awake() { base.Awake(); verticalScrollbar = m_VerticalScrollbar; }    // a prefab's bar
        private RectTransform View { get { return view != null ? view : transform as RectTransform; } }

        // Room the content has to move along an axis, and where it is within that room (0 = left/bottom).
        private float Room(int axis) { return content == null ? 0f : content.rect.size[axis] - View.rect.size[axis]; }
        private float Offset(int axis)
        {
            if (content == null) return 0f;
            Rect c = content.rect, v = View.rect;
            Vector3 cmin = View.InverseTransformPoint(content.TransformPoint(new Vector3(c.xMin, c.yMin, 0f)));
            return v.min[axis] - cmin[axis];
        }
        private float GetNormalized(int axis)
        {
            float room = Room(axis);
            if (room <= 0f) return Offset(axis) > 0f ? 1f : 0f;
            return Offset(axis) / room;
        }
        private void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            float room = Room(axis);
            float delta = Offset(axis) - value * Mathf.Max(room, 0f);
            if (!(Mathf.Abs(delta) >= 1e-4f)) return;    // as Unity, which moves only past a threshold: a NaN position (0/0 of an empty list's fit) moves nothing
            Vector3 lp = content.localPosition;
            lp[axis] += delta;
            content.localPosition = lp;
            // Here onValueChanged fires at once on every move; Unity raises it from LateUpdate, at
            // most once a frame, when the content or its bounds have changed.
            Changed();
        }
        private void Changed()
        {
            var n = normalizedPosition;
            m_VerticalScrollbar?.SetValueWithoutNotify(n.y);
            onValueChanged.Invoke(n);
        }
        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }
        private void SetVerticalNormalizedPosition(float v) { SetNormalized(v, 1); }

        private void MoveBy(Vector2 d)
        {
            if (content == null) return;
            if (!horizontal) d.x = 0f;
            if (!vertical) d.y = 0f;
            var lp = content.localPosition;
            content.localPosition = new Vector3(lp.x + d.x, lp.y + d.y, lp.z);
            // Elastic is clamped at once here, just like Clamped; Unity lets elastic content
            // overshoot and springs it back over time.
            if (movementType != MovementType.Unrestricted)
                for (int axis = 0; axis < 2; axis++)
                {
                    float n = GetNormalized(axis);
                    if (n < 0f || n > 1f) SetNormalized(Mathf.Clamp01(n), axis);
                }
            Changed();
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// The screen-space delta moves the content unchanged; Unity turns pointer positions into
        /// the viewport's local space, so canvas scale changes the distance there but not here.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { if (IsActive() && eventData.button == PointerEventData.InputButton.Left) MoveBy(eventData.delta); }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            Vector2 d = data.scrollDelta;
            d.y *= -1f;
            if (vertical && !horizontal && Mathf.Abs(d.x) > Mathf.Abs(d.y)) d.y = d.x;
            if (horizontal && !vertical && Mathf.Abs(d.y) > Mathf.Abs(d.x)) d.x = d.y;
            MoveBy(d * scrollSensitivity);
        }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }
}
