// Stand-in for UnityEngine.EventSystems.RaycastResult: what a raycaster hit under the pointer.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
        public float distance { get; set; }
        public float index { get; set; }
        public int depth { get; set; }
        public int sortingLayer { get; set; }
        public int sortingOrder { get; set; }
        public Vector3 worldPosition { get; set; }
        public Vector3 worldNormal { get; set; }
        public Vector2 screenPosition { get; set; }
        /// <summary>
        /// Clear leaves worldNormal zero here, where Unity's Clear sets it to Vector3.up.
        /// </summary>
        public void Clear() { this = default; }
    }
}
