/*
 * Describes the check_download call, which returns a list of master data entries with size and
 * modified values and a list of asset bundle entries with version and size. GetRequestData sends a
 * language and a Unity version. GetResponse parses the reply into AccountLinkResponse, whose __dat
 * is a CheckDownloadData. The nested types only give JsonUtility the reply's shape, so their field
 * names must match the JSON keys.
 */
namespace Delta.Network.Container
{
    using Delta.Core.Utility;
    using UnityEngine;

    public class CheckDownloadContainer : MonoBehaviour
    {
        //--Json定義--//
        //リザルト規定
        [System.Serializable]
        public class AccountLinkResponse : BaseResponse
        {
            public CheckDownloadData __dat;
        }

        [System.Serializable]
        public class CheckDownloadData
        {
            public MasterVersionListInfo[] masterVersionList;
            public AssetBundleVersionInfo[] assetBundleVersionList;
        }

        [System.Serializable]
        public class MasterVersionListInfo
        {
            public string name;
            public int size;
            public int modified;
        }

        [System.Serializable]
        public class AssetBundleVersionInfo
        {
            public string name;
            public int version;
            public int size;
        }
        //--Json定義--//

        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "check_download";

        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static AccountLinkResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<AccountLinkResponse>(json);
        }

        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(
            string language, string unityVersion = "")
        {
            BaseRequestData data = new BaseRequestData();

            // The constructor already adds language from ApplicationLanguage, so the form carries
            // language twice, the constructor's value first.
            data.AddField("language", language);
            // With the default argument, unity_version is sent as an empty string rather than left
            // out.
            data.AddField("unity_version", unityVersion);

            return data;
        }
    }
}
