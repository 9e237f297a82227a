// Stand-in for UnityEngine.EventSystems.BaseRaycaster and PhysicsRaycaster: the raycasters the EventSystem asks.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }
        protected override void OnEnable() { base.OnEnable(); if (!all.Contains(this)) all.Add(this); }
        protected override void OnDisable() { all.Remove(this); base.OnDisable(); }
    }

    // Casts the pointer's ray through the physics stand-in from its camera.
    public class PhysicsRaycaster : BaseRaycaster
    {
        private Camera cam;
        public override Camera eventCamera { get { if (cam == null) cam = GetComponent<Camera>(); return cam ?? Camera.main; } }
        public LayerMask eventMask { get; set; } = -1;
        public int depth { get { return eventCamera != null ? (int)eventCamera.depth : 0xFFFFFF; } }
        public int finalEventMask { get { return eventCamera != null ? eventCamera.cullingMask & eventMask : -1; } }
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = eventCamera;
            if (c == null) return;
            var ray = c.ScreenPointToRay(eventData.position);
            // Hits are added in the physics call's order and no point is skipped; Unity's
            // raycaster ignores screen points outside the camera's pixel rect and sorts hits by
            // distance.
            foreach (var h in Physics.RaycastAll(ray, c.farClipPlane - c.nearClipPlane, finalEventMask))
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = h.collider.gameObject, module = this, distance = h.distance, worldPosition = h.point, worldNormal = h.normal,
                    screenPosition = eventData.position, index = resultAppendList.Count
                });
        }
    }
}
