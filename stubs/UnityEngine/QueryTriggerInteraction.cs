// Stand-in for UnityEngine.QueryTriggerInteraction.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
}
