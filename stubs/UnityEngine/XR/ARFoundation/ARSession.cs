// Stands in for AR Foundation's ARSession (a device: plain). This machine has no AR device, so the
// session state is Unsupported and tracking never starts.
namespace UnityEngine.XR.ARFoundation
{
    public class ARSession : MonoBehaviour
    {
        public static ARSessionState state { get; private set; } = ARSessionState.Unsupported;

        /// <summary>Restarts tracking, where a session is running.</summary>
        public void Reset()
        {
            if (state >= ARSessionState.Ready) state = ARSessionState.SessionInitializing;
        }
    }
}
