// Stand-in for UnityEngine.SpriteRenderer: keeps its sprite and tint.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = sprite != null ? sprite.bounds.size : Vector3.zero;
                // Ignores pivot and rotation, unlike Unity's world-space bounds.
                return new Bounds(transform.position, Vector3.Scale(s, transform.lossyScale));
            }
        }
    }
}
