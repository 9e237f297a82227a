// Stands in for the Sign in with Apple plug-in's UserCredentialState.
namespace UnityEngine.SignInWithApple
{
    public enum UserCredentialState
    {
        Revoked = 0,
        Authorized = 1,
        NotFound = 2
    }
}
