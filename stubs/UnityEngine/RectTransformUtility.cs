// Stand-in for UnityEngine.RectTransformUtility: screen/rect conversions (overlay canvases are in screen pixels,
// others go through the camera).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            // With no camera the point just takes the rect's z and ignores its tilt; Unity casts a
            // forward ray onto the rect's plane, so results differ for tilted rects.
            if (cam == null) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z); return true; }
            Ray ray = cam.ScreenPointToRay(screenPoint);
            Vector3 n = rect.rotation * Vector3.back;
            float d = Vector3.Dot(n, ray.direction);
            if (Mathf.Abs(d) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - ray.origin, n) / d;
            if (t < 0f) return false;
            worldPoint = ray.GetPoint(t);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 w)) return false;
            Vector3 l = rect.InverseTransformPoint(w);
            localPoint = new Vector2(l.x, l.y);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 l) && rect.rect.Contains(l);
        }
    }
}
