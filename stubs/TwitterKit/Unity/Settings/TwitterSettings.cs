// Stands in for Twitter Kit's TwitterSettings (the stored tokens).
namespace TwitterKit.Unity.Settings
{
    public class TwitterSettings
    {
        public static string AccessToken { get; set; }
        public static string AccessTokenSecret { get; set; }
        public static string PinCode { get; set; }
    }
}
