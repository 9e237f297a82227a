// Stand-in for UnityEngine.SendMessageOptions (Unity engine message option).
namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
