// Stand-in for UnityEngine.Collider: keeps its settings; Physics.Step, hooked to the fixed step, sends its contact messages.
namespace UnityEngine
{
    public class Collider : Component
    {
        static Collider() { EngineLoop.fixedStep += Physics.Step; }
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        public PhysicsMaterial material { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public Vector3 ClosestPoint(Vector3 position) { return Vector3.Min(Vector3.Max(position, bounds.min), bounds.max); }
        /// <summary>
        /// Always misses here, unlike Unity, which tests the ray against this collider's shape.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
    }
}
