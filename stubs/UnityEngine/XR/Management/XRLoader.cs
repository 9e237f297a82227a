// Stands in for XR Management's XRLoader (starts an XR device's subsystems).
namespace UnityEngine.XR.Management
{
    public abstract class XRLoader : ScriptableObject
    {
        public abstract bool Initialize();
        public abstract bool Start();
    }
}
