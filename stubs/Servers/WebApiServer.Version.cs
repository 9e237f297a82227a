// Stands in for the game web API's version check (check_version), which the client's start posts first, and for the
// app store it names (store/NAME: the app files a test puts there, the update the title downloads on a version mismatch).
using System.Collections.Concurrent;
using System.IO;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>The app version the server accepts; the client's Application.version unless a test sets another.</summary>
        public static string AppVersion = UnityEngine.Application.version;
        /// <summary>Non-zero answers the client as a review build, switching it to ReviewServerUrl.</summary>
        public static int IsReviewVersion;

        /// <summary>The app's download check_version names (appStoreUrl); this stand-in's store/ unless a test sets another.</summary>
        public static string AppStoreUrl;
        /// <summary>The store's files by name (store/NAME), as a test puts them.</summary>
        public static readonly ConcurrentDictionary<string, byte[]> StoreFiles = new ConcurrentDictionary<string, byte[]>();

        /// <summary>The servers the client is sent to: this stand-in's own folders unless set.</summary>
        public static string AssetBundleServerUrl, WebViewServerUrl, ResWebServerUrl, ReviewServerUrl;

        [WebApi("check_version")]
        static object CheckVersion(WebApiRequest req)
        {
            return new
            {
                appVersion = AppVersion,
                appStoreUrl = AppStoreUrl ?? BaseUrl + "store/",
                isReviewVersion = IsReviewVersion,
                reviewServerUrl = ReviewServerUrl ?? BaseUrl,
                assetBundleServerUrl = AssetBundleServerUrl ?? BaseUrl + "assetbundle/",
                webViewServerUrl = WebViewServerUrl ?? BaseUrl + "webview/",
                resWebServerUrl = ResWebServerUrl ?? BaseUrl + "res/",
            };
        }

        [WebApi("store/*")]
        static object StoreFile(WebApiRequest req)
        {
            if (StoreFiles.TryGetValue(req.Api.Substring("store/".Length), out var file)) return file;
            throw new FileNotFoundException("no such file: " + req.Api);
        }
    }
}
