// Stand-in for UnityEngine.UI.GraphicRaycaster: hits the raycast-target graphics of its canvas under the pointer
// (by their rects), front-most first, within masks.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas Canvas { get { return GetComponent<Canvas>(); } }
        public override int sortOrderPriority { get { return Canvas != null && Canvas.renderMode == RenderMode.ScreenSpaceOverlay ? Canvas.sortingOrder : base.sortOrderPriority; } }
        public override int renderOrderPriority { get { return Canvas != null && Canvas.renderMode == RenderMode.ScreenSpaceOverlay ? Canvas.renderOrder : base.renderOrderPriority; } }
        public override Camera eventCamera
        {
            get
            {
                var c = Canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        private static bool Inside(Transform t, Vector2 sp, Camera cam)
        {
            for (; t != null; t = t.parent)
            {
                if (t.TryGetComponent(out RectMask2D m) && !m.IsRaycastLocationValid(sp, cam)) return false;
                if (t.TryGetComponent(out Mask k) && !k.IsRaycastLocationValid(sp, cam)) return false;
            }
            return true;
        }
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = Canvas;
            if (canvas == null) return;
            var cam = eventCamera;
            Vector2 sp = eventData.position;
            var hits = canvas.GetComponentsInChildren<Graphic>()
                .Where(g => g.raycastTarget && g.isActiveAndEnabled && g.GetComponentInParent<Canvas>() == canvas && g.rectTransform != null
                    && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, sp, cam) && Inside(g.transform, sp, cam) && g.Raycast(sp, cam))
                .ToList();
            // Later in the hierarchy draws on top, as the canvas draws in hierarchy order.
            var order = canvas.GetComponentsInChildren<Transform>().Select((t, i) => (t, i)).ToDictionary(p => p.t, p => p.i);
            // This stub keeps graphics that face away from the camera and measures distance to the
            // graphic's pivot, while Unity skips reversed graphics by default and measures along
            // the pointer ray to the graphic's plane.
            foreach (var g in hits.OrderByDescending(g => order[g.transform]))
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, depth = order[g.transform], sortingLayer = canvas.sortingLayerID, sortingOrder = canvas.sortingOrder,
                    screenPosition = sp, worldPosition = g.transform.position, index = resultAppendList.Count,
                    distance = cam == null ? 0f : Vector3.Distance(cam.transform.position, g.transform.position)
                });
        }
    }
}
