// Stand-in for UnityEngine.Space (Unity engine transform space).
namespace UnityEngine
{
    public enum Space { World, Self }
}
