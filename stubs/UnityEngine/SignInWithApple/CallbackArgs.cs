// Stands in for the Sign in with Apple plug-in's CallbackArgs: the result of a sign-in request.
namespace UnityEngine.SignInWithApple
{
    public class CallbackArgs
    {
        public UserCredentialState credentialState;
        public UserInfo userInfo;
        public string error;
    }
}
