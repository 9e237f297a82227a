// Stands in for the Sign in with Apple plug-in's component (a sign-in service: plain). Apple's
// sign-in exists only on Apple's systems, so each request answers with an error saying so.
using System;

namespace UnityEngine.SignInWithApple
{
    public class SignInWithApple : MonoBehaviour
    {
        public const string Unavailable = "Sign in with Apple is not available on this platform.";

        public class CallbackArgs : UnityEngine.SignInWithApple.CallbackArgs
        {
        }

        public void Login(Action<CallbackArgs> callback, Action earlierVersion = null)
        {
            callback(new CallbackArgs { credentialState = UserCredentialState.NotFound, error = Unavailable });
        }

        public void GetCredentialState(string userID, Action<CallbackArgs> callback, Action earlierVersion = null)
        {
            callback(new CallbackArgs { credentialState = UserCredentialState.NotFound, error = Unavailable });
        }
    }
}
