// Stands in for Twity's Oauth state (the tokens of a Twitter sign-in).
namespace Twity
{
    public class Oauth
    {
        public static string requestToken;
        public static string accessToken;
        public static string accessTokenSecret;
        public static string oauth_verifier;
        public static string authorizeURL;
    }
}
