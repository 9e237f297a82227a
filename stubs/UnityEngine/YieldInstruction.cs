// Stand-in for UnityEngine.YieldInstruction (Unity engine base of coroutine waits).
namespace UnityEngine
{
    public class YieldInstruction { }
}
