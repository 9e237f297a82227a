// Stands in for the Sign in with Apple plug-in's UserInfo.
namespace UnityEngine.SignInWithApple
{
    public struct UserInfo
    {
        public string userId;
    }
}
