/*
 * On Awake, replaces the bounds of this object's MeshFilter mesh with a box of the configured
 * center and size.
 */
using UnityEngine;

namespace Delta.Avatar.Benchmark
{
    public class SetBounds : MonoBehaviour
    {
        public Vector3 boundsCenter = Vector3.zero;
        public Vector3 boundsSize = Vector3.one * 100;

        private void Awake()
        {
            GetComponent<MeshFilter>().mesh.bounds = new Bounds(boundsCenter, boundsSize);
        }
    }
}
