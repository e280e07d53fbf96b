// Stand-in for the Unity engine (UnityEngine.dll): NetworkReachability.
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }
}
