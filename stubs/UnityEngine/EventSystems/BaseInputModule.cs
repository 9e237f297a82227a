// Stand-in for UnityEngine.EventSystems.BaseInputModule / PointerInputModule / StandaloneInputModule: turns the
// Input stand-in's mouse into pointer events each frame (enter/exit, down/up/click, drag, scroll).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public virtual bool IsPointerOverGameObject(int pointerId) { return false; }
        public virtual void Process() { }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        protected readonly Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();
        public override bool IsPointerOverGameObject(int pointerId)
        {
            // Every negative id maps to the left-mouse record here; Unity looks the id up as
            // given.
            if (pointerId < 0) pointerId = kMouseLeftId;
            return m_PointerData.TryGetValue(pointerId, out var d) && d.pointerEnter != null;
        }
        protected PointerEventData GetLastPointerEventData(int id) { return m_PointerData.TryGetValue(id, out var d) ? d : null; }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        private readonly List<RaycastResult> hits = new List<RaycastResult>();
        /// <summary>
        /// These names are kept but never read: unlike Unity's module, this stub sends no move,
        /// submit or cancel events.
        /// </summary>
        public string horizontalAxis { get; set; } = "Horizontal";
        public string verticalAxis { get; set; } = "Vertical";
        public string cancelButton { get; set; } = "Cancel";

        /// <summary>
        /// Here the module drives itself from its own Update, only while its EventSystem is
        /// current; in Unity the EventSystem calls Process.
        /// </summary>
        private void Update() { if (eventSystem != null && EventSystem.current == eventSystem) Process(); }

        /// <summary>
        /// Only the left mouse button is read; unlike Unity, this stub tracks no right or middle
        /// button and no touches.
        /// </summary>
        public override void Process()
        {
            if (!m_PointerData.TryGetValue(kMouseLeftId, out var d)) m_PointerData[kMouseLeftId] = d = new PointerEventData(eventSystem) { pointerId = kMouseLeftId };
            Vector2 pos = Input.mousePosition;
            d.delta = pos - d.position;
            d.position = pos;
            d.scrollDelta = Input.mouseScrollDelta;
            d.button = PointerEventData.InputButton.Left;
            eventSystem.RaycastAll(d, hits);
            d.pointerCurrentRaycast = hits.FirstOrDefault();
            var target = d.pointerCurrentRaycast.gameObject;

            if (d.pointerEnter != target)
            {
                if (d.pointerEnter != null) ExecuteEvents.ExecuteHierarchy(d.pointerEnter, d, ExecuteEvents.pointerExitHandler);
                d.pointerEnter = target;
                if (target != null) ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerEnterHandler);
            }
            if (Input.GetMouseButtonDown(0))
            {
                d.eligibleForClick = true; d.pressPosition = pos; d.pointerPressRaycast = d.pointerCurrentRaycast; d.rawPointerPress = target;
                d.pointerPress = ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
                if (d.pointerDrag != null) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.initializePotentialDrag);
                if (target != null && eventSystem.currentSelectedGameObject != ExecuteEvents.GetEventHandler<ISelectHandler>(target)) eventSystem.SetSelectedGameObject(null, d);
            }
            if (d.pointerDrag != null && Input.GetMouseButton(0))
            {
                if (!d.dragging && (pos - d.pressPosition).magnitude >= eventSystem.pixelDragThreshold)
                { d.dragging = true; ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.beginDragHandler); }
                if (d.dragging && d.delta.sqrMagnitude > 0f) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
            }
            if (Input.GetMouseButtonUp(0))
            {
                ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
                var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                if (d.pointerPress != null && d.pointerPress == click && d.eligibleForClick)
                { d.clickCount++; d.clickTime = Time.unscaledTime; ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerClickHandler); }
                else if (d.pointerDrag != null && d.dragging) ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.dropHandler);
                if (d.pointerDrag != null && d.dragging) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.endDragHandler);
                d.eligibleForClick = false; d.pointerPress = null; d.rawPointerPress = null; d.dragging = false; d.pointerDrag = null;
            }
            if (d.scrollDelta.sqrMagnitude > 0f) ExecuteEvents.ExecuteHierarchy(ExecuteEvents.GetEventHandler<IScrollHandler>(target), d, ExecuteEvents.scrollHandler);
            if (eventSystem.currentSelectedGameObject != null) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem), ExecuteEvents.updateSelectedHandler);
        }
    }
}
