/*
 * Hierarchy helpers: FindRecursive searches a Transform and all its descendants for a name, and
 * SetLayerRecursively assigns one named layer to a GameObject and its whole subtree.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar.Default
{
    static class TransformExtensions
    {
        public static Transform FindRecursive(this Transform parent, string name)
        {
            // Breadth-first search that starts with parent itself, so the shallowest match wins;
            // among matches at the same depth, the one earlier in child order is returned. Returns
            // null when nothing matches.
            Queue<Transform> queue = new Queue<Transform>();
            queue.Enqueue(parent);

            while (0 < queue.Count)
            {
                Transform t = queue.Dequeue();
                if (t.name == name)
                {
                    return t;
                }

                foreach (Transform child in t)
                {
                    queue.Enqueue(child);
                }
            }

            return null;
        }

        public static void SetLayerRecursively(this GameObject self, string layerName)
        {
            // The layer index is looked up again for every object in the subtree.
            self.layer = LayerMask.NameToLayer(layerName);

            foreach (Transform n in self.transform)
            {
                // Recursion depth equals the depth of the hierarchy below self.
                n.gameObject.SetLayerRecursively(layerName);
            }
        }
    }
}
