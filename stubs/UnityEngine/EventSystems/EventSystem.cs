// Stand-in for UnityEngine.EventSystems.EventSystem: the selection and the raycast over every active raycaster.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the most recently enabled system as current, sends deselect then select when the
    /// selection changes, and gathers and sorts hits from every active raycaster.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject selected;
        private bool selecting;
        public static EventSystem current { get { return systems.Count > 0 ? systems[systems.Count - 1] : null; } set { if (value != null) { systems.Remove(value); systems.Add(value); } } }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject { get { return selected; } }
        public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }
        public bool alreadySelecting { get { return selecting; } }
        /// <summary>
        /// Always true here, whereas Unity reports whether the application has focus.
        /// </summary>
        public bool isFocused { get { return true; } }

        protected override void OnEnable() { systems.Remove(this); systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }
        protected override void Start() { if (firstSelectedGameObject != null && selected == null) SetSelectedGameObject(firstSelectedGameObject); }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A reentrant call returns silently here, where Unity logs an error.
            if (selecting || selected == this.selected) return;
            selecting = true;
            ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
            this.selected = selected;
            ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.selectHandler);
            selecting = false;
        }

        // Results front-most first: by the raycasters' priority, then sorting order, depth and distance.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in BaseRaycaster.all.ToArray()) if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            var sorted = raycastResults.OrderByDescending(x => x.module.sortOrderPriority).ThenByDescending(x => x.module.renderOrderPriority)
                .ThenByDescending(x => x.sortingOrder).ThenByDescending(x => x.depth).ThenBy(x => x.distance).ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(PointerInputModule.kMouseLeftId); }
        public bool IsPointerOverGameObject(int pointerId)
        {
            var m = currentInputModule;
            return m != null && m.IsPointerOverGameObject(pointerId);
        }
    }
}
