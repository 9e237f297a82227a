// Stand-in for UnityEngine.WaitForEndOfFrame (Unity engine wait until the frame's end).
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
