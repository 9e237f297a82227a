/*
 * Describes the check_version call. The form sends an app version, and the reply's __dat gives the
 * current appVersion, a store URL, a review flag and several server URLs. The shared __bas part
 * carries the maintenance flag that the Maintenance enum names.
 */
namespace Delta.Network.Container
{
    using UnityEngine;
    public class CheckVersionContainer : MonoBehaviour
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "check_version";

        /// <summary>Values of __bas.isMaintenance.</summary>
        public enum Maintenance
        {
            /// <summary>
            /// None is 0 and NowMaintenance is 1, so casting an isMaintenance of 1 to Maintenance
            /// gives NowMaintenance.
            /// </summary>
            None,
            NowMaintenance,
        }

        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static CheckVersionResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<CheckVersionResponse>(json);
        }

        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(string app_version)
        {
            BaseRequestData data = new BaseRequestData();

            // The constructor also adds app_version from Application.version, so the form carries
            // it twice, with the constructor's value first.
            data.AddField("app_version", app_version);
            return data;
        }
    }

    [System.Serializable]
    public class CheckVersionResponse : BaseResponse
    {
        public CheckVersionData __dat;
    }

    [System.Serializable]
    public class CheckVersionData
    {
        public string appVersion;
        public string appStoreUrl;
        public int isReviewVersion;
        public string reviewServerUrl;
        public string assetBundleServerUrl;
        public string webViewServerUrl;
        public string resWebServerUrl;
    }
}
