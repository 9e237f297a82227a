// Stand-in for UnityEngine.XR.XRInputSubsystem: a subsystem that is not running (no XR device).
namespace UnityEngine.XR
{
    public class XRInputSubsystem
    {
        public bool running { get; private set; }
        public void Start() { running = true; }
        public void Stop() { running = false; }
        public void Destroy() { running = false; }
    }
}
