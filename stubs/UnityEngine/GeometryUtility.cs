// Stand-in for UnityEngine.GeometryUtility: a camera's frustum planes (normals inward; left, right, bottom, top,
// near, far) and the box-in-frustum test.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>
        /// The planes are built from the transform, field of view, aspect and clip distances. Unity
        /// derives them from projectionMatrix times worldToCameraMatrix, so a custom projection
        /// matrix has no effect here.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Vector3 p = camera.transform.position;
            Quaternion r = camera.transform.rotation;
            float t = camera.orthographic ? 0f : Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), th = t * camera.aspect;
            if (camera.orthographic)
            {
                float hh = camera.orthographicSize, hw = hh * camera.aspect;
                return new[]
                {
                    new Plane(r * Vector3.right, p - r * Vector3.right * hw), new Plane(r * Vector3.left, p + r * Vector3.right * hw),
                    new Plane(r * Vector3.up, p - r * Vector3.up * hh), new Plane(r * Vector3.down, p + r * Vector3.up * hh),
                    new Plane(r * Vector3.forward, p + r * Vector3.forward * camera.nearClipPlane), new Plane(r * Vector3.back, p + r * Vector3.forward * camera.farClipPlane)
                };
            }
            return new[]
            {
                new Plane(r * new Vector3(1f, 0f, th), p), new Plane(r * new Vector3(-1f, 0f, th), p),
                new Plane(r * new Vector3(0f, 1f, t), p), new Plane(r * new Vector3(0f, -1f, t), p),
                new Plane(r * Vector3.forward, p + r * Vector3.forward * camera.nearClipPlane), new Plane(r * Vector3.back, p + r * Vector3.forward * camera.farClipPlane)
            };
        }
        /// <summary>
        /// Unity requires exactly six entries, but here a longer array is accepted.
        /// </summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) { CalculateFrustumPlanes(camera).CopyTo(planes, 0); }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var pl in planes)
            {
                Vector3 n = pl.normal, e = bounds.extents;
                Vector3 far = bounds.center + new Vector3(n.x >= 0f ? e.x : -e.x, n.y >= 0f ? e.y : -e.y, n.z >= 0f ? e.z : -e.z);
                if (pl.GetDistanceToPoint(far) < 0f) return false;
            }
            return true;
        }
    }
}
