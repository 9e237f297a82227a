// Stand-in for UnityEngine.WaitForFixedUpdate (Unity engine wait until the next fixed step).
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction { }
}
