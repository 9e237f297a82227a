// Stands in for UnityEngine.GeometryUtility: camera frustum planes and the box-against-planes test.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>The six planes (left, right, bottom, top, near, far) of the camera's view, normals inward.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            Vector4[] p = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            var planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                planes[i] = new Plane(new Vector3(p[i].x, p[i].y, p[i].z), p[i].w);
            }
            return planes;
        }

        /// <summary>True when the box is inside or crosses every plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var plane in planes)
            {
                Vector3 n = plane.normal, e = bounds.extents;
                float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (plane.GetDistanceToPoint(bounds.center) + r < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
