// Stand-in for UnityEngine.UI.Scrollbar: a 0..1 value raising onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [System.Serializable] public class ScrollEvent : UnityEvent<float> { }
        private float v, sz = 0.2f;
        public Direction direction { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get { return sz; } set { sz = Mathf.Clamp01(value); } }
        public float value
        {
            get { return v; }
            set { Set(value, true); }
        }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
        private void Set(float input, bool sendCallback)
        {
            float n = Mathf.Clamp01(input);
            if (v == n) return;
            v = n;
            if (sendCallback) onValueChanged.Invoke(value);
        }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || !(transform is RectTransform rt)) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            Rect r = rt.rect;
            bool vertical = direction == Direction.BottomToTop || direction == Direction.TopToBottom;
            // The pointer's place over the whole rect gives the value; Unity measures it over the
            // track the handle's size leaves and from the point where the handle was grabbed.
            float t = vertical ? Mathf.InverseLerp(r.yMin, r.yMax, local.y) : Mathf.InverseLerp(r.xMin, r.xMax, local.x);
            value = direction == Direction.RightToLeft || direction == Direction.TopToBottom ? 1f - t : t;
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }
}
