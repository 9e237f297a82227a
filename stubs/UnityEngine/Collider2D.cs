// Stand-in for UnityEngine.Collider2D and BoxCollider2D: kept settings; no 2D physics runs.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }
}
