// Stand-in for UnityEngine.SphereCollider: keeps its sphere.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// Ignores the transform's scale; Unity scales the radius by the largest axis of the scale.
        /// </summary>
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * (radius * 2f)); } }
    }
}
