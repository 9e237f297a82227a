// Stand-in for UnityEngine.NetworkReachability (Unity engine network state).
namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
}
