using UnityEngine;

namespace Delta.ColliderVisualize
{
    /// <summary>
    /// Shows the bounds of the object's colliders as a coloured box while it is on the object;
    /// DestroyColliderVisualizer takes the box and this component away.
    /// </summary>
    public class ColliderVisualizer : MonoBehaviour
    {
        public enum VisualizerColorType
        {
            Red,
            Green,
            Blue,
        }

        private GameObject box;

        public void Initialize(VisualizerColorType colorType)
        {
            var colliders = GetComponentsInChildren<Collider>();
            if (colliders.Length == 0)
            {
                return;
            }
            var bounds = colliders[0].bounds;
            foreach (var c in colliders)
            {
                bounds.Encapsulate(c.bounds);
            }
            box = new GameObject("ColliderVisualizer");
            box.transform.SetParent(transform, false);
            box.transform.position = bounds.center;
            box.transform.localScale = bounds.size;
            var color = colorType == VisualizerColorType.Red ? Color.red : colorType == VisualizerColorType.Green ? Color.green : Color.blue;
            box.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Color")) { color = new Color(color.r, color.g, color.b, 0.3f) };
        }

        public void DestroyColliderVisualizer()
        {
            if (box != null)
            {
                Destroy(box);
            }
            Destroy(this);
        }
    }
}
