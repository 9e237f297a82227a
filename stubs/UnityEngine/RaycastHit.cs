// Stand-in for UnityEngine.RaycastHit: what a ray query found.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
        /// <summary>
        /// This is always the collider's transform; Unity gives the attached rigidbody's transform
        /// when the collider has one.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }
}
