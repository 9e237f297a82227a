// Stand-in for UnityEngine.WaitForSeconds (Unity engine scaled-time coroutine wait).
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
