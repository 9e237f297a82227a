// Stand-in for UnityEngine.CharacterController: Move shifts the transform; a downward move stops on the top of the
// first collider below (by the physics stand-in's bounds), which makes it grounded.
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public float skinWidth { get; set; } = 0.08f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool detectCollisions { get; set; } = true;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), new Vector3(radius * 2f, height, radius * 2f)); } }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            collisionFlags = CollisionFlags.None;
            isGrounded = false;
            if (motion.y <= 0f && detectCollisions)
            {
                Vector3 foot = transform.TransformPoint(center) + Vector3.down * (height / 2f);
                Vector3 from = foot + new Vector3(motion.x, 0f, motion.z) + Vector3.up * stepOffset;
                float reach = stepOffset - motion.y + skinWidth;
                // A probe starting inside a collider (the foot sunk more than a step into it; a ray from inside hits nothing)
                // stands on its top, as Unity's controller is pushed out of what it overlaps.
                foreach (var c in Physics.OverlapBox(from, Vector3.zero, Quaternion.identity, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                {
                    if (c == this || c.transform.IsChildOf(transform)) continue;
                    motion.y = c.bounds.max.y - foot.y;
                    isGrounded = true;
                    collisionFlags = CollisionFlags.Below;
                    reach = 0f;
                    break;
                }
                if (reach > 0f) foreach (var h in System.Linq.Enumerable.OrderBy(Physics.RaycastAll(from, Vector3.down, reach, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore), x => x.distance))
                {
                    if (h.collider == this || h.collider.transform.IsChildOf(transform)) continue;
                    motion.y = h.point.y - foot.y;
                    isGrounded = true;
                    collisionFlags = CollisionFlags.Below;
                    break;
                }
            }
            if (motion.magnitude >= minMoveDistance) transform.position = start + motion;
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return collisionFlags;
        }
    }

    [System.Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
}
