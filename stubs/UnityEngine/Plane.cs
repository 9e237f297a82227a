// Stands in for UnityEngine.Plane: a plane by its normal and distance from the origin.
namespace UnityEngine
{
    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public Plane(Vector3 inNormal, float d)
        {
            float m = inNormal.magnitude;
            normal = m > 0f ? inNormal / m : inNormal;
            distance = m > 0f ? d / m : d;
        }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(normal, point) + distance;
    }
}
