// Stand-in for UnityEngine.AI.NavMeshAgent: keeps its destination and settings; no navigation mesh, so it is never
// on one and does not move.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public Vector3 destination { get; set; }
        public float speed { get; set; } = 3.5f;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool isOnNavMesh { get { return false; } }
        public Vector3 velocity { get; set; }
        public bool SetDestination(Vector3 target) { destination = target; return isOnNavMesh; }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; return true; }
    }
}
