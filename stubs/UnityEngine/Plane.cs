// Stand-in for UnityEngine.Plane: a normal and the distance from the origin.
namespace UnityEngine
{
    /// <summary>
    /// Unity's Plane also has GetSide, SameSide, ClosestPointOnPlane and Flip, which this stub
    /// lacks.
    /// </summary>
    public struct Plane
    {
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }
        public Plane(Vector3 a, Vector3 b, Vector3 c) : this(Vector3.Cross(b - a, c - a), a) { }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(normal, point) + distance; }
        public bool Raycast(Ray ray, out float enter)
        {
            float d = Vector3.Dot(ray.direction, normal), n = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Abs(d) < 1e-6f) { enter = 0f; return false; }
            enter = n / d;
            return enter > 0f;
        }
    }
}
