// Stand-in for UnityEngine.UI.Slider: a clamped value that raises onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [System.Serializable] public class SliderEvent : UnityEvent<float> { }
        private float min, max = 1f, v;
        public Direction direction { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get { return min; } set { min = value; Set(v, true); } }
        public float maxValue { get { return max; } set { max = value; Set(v, true); } }
        public virtual float value { get { return v; } set { Set(value, true); } }
        public float normalizedValue
        {
            get { return Mathf.Approximately(min, max) ? 0f : Mathf.InverseLerp(min, max, value); }
            set { this.value = Mathf.Lerp(min, max, value); }
        }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
        protected virtual void Set(float input, bool sendCallback)
        {
            float n = Mathf.Clamp(input, Mathf.Min(min, max), Mathf.Max(min, max));
            if (v == n) return;
            v = n;
            if (sendCallback) onValueChanged.Invoke(n);
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || !(transform is RectTransform rt)) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            Rect r = rt.rect;
            bool vertical = direction == Direction.BottomToTop || direction == Direction.TopToBottom;
            // The value comes from the pointer's place over this object's own rect; Unity measures
            // over the handle or fill container and keeps the offset at which the handle was
            // grabbed.
            float t = vertical ? Mathf.InverseLerp(r.yMin, r.yMax, local.y) : Mathf.InverseLerp(r.xMin, r.xMax, local.x);
            normalizedValue = direction == Direction.RightToLeft || direction == Direction.TopToBottom ? 1f - t : t;
        }
        public override void OnPointerDown(PointerEventData eventData) { base.OnPointerDown(eventData); OnDrag(eventData); }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }
}
