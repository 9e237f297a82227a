// Stand-in for UnityEngine.CapsuleCollider: keeps its capsule.
namespace UnityEngine
{
    /// <summary>
    /// Bounds stay a point at the transform here; Unity's enclose the capsule.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }
}
