/*
 * Places one child object at the world bounds of this object's collider and removes it again.
 * Initialize can run repeatedly and reuses that child, and DestroyColliderVisualizer removes the
 * child and then this component.
 */
using UnityEngine;

namespace Delta.ColliderVisualize
{
    /// <summary>
    /// Shows an object's collider while editing: a child box the size of the collider's bounds,
    /// tinted by the type's color.
    /// </summary>
    public class ColliderVisualizer : MonoBehaviour
    {
        public enum VisualizerColorType
        {
            Red,
        }

        private GameObject visual_;

        public Color color { get; private set; }

        public void Initialize(VisualizerColorType type)
        {
            // Red is set whatever type is passed.
            color = Color.red;
            // The child is created only on the first call, so later calls move and resize the same
            // child.
            if (visual_ == null)
            {
                visual_ = new GameObject("ColliderVisualizer");
                visual_.transform.SetParent(transform, false);
            }
            Collider col = GetComponent<Collider>();
            // Without a collider, the child keeps its last position and scale.
            if (col != null)
            {
                Bounds bounds = col.bounds;
                visual_.transform.position = bounds.center;
                visual_.transform.localScale = bounds.size;
            }
        }

        public void DestroyColliderVisualizer()
        {
            if (visual_ != null)
            {
                Destroy(visual_);
                visual_ = null;
            }
            Destroy(this);
        }
    }
}
