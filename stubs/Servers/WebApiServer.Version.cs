// Stands in for the game web API's version check (check_version), which the client's start posts first.
namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>The app version the server accepts; the client's Application.version unless a test sets another.</summary>
        public static string AppVersion = UnityEngine.Application.version;
        /// <summary>Non-zero answers the client as a review build, switching it to ReviewServerUrl.</summary>
        public static int IsReviewVersion;

        /// <summary>The servers the client is sent to: this stand-in's own folders unless set.</summary>
        public static string AssetBundleServerUrl, WebViewServerUrl, ResWebServerUrl, ReviewServerUrl;

        [WebApi("check_version")]
        static object CheckVersion(WebApiRequest req)
        {
            return new
            {
                appVersion = AppVersion,
                appStoreUrl = BaseUrl + "store/",
                isReviewVersion = IsReviewVersion,
                reviewServerUrl = ReviewServerUrl ?? BaseUrl,
                assetBundleServerUrl = AssetBundleServerUrl ?? BaseUrl + "assetbundle/",
                webViewServerUrl = WebViewServerUrl ?? BaseUrl + "webview/",
                resWebServerUrl = ResWebServerUrl ?? BaseUrl + "res/",
            };
        }
    }
}
