/*
 * Describes the account/token_check call. GetRequestData builds the POST form, and GetResponse
 * turns the reply JSON into AccountTokenCheckResponse. Its __dat carries enable, result and
 * serverTime beside the shared __bas and __err parts. All members are static, so no instance is
 * needed.
 */
namespace Delta.Network.Container
{
    using UnityEngine;
    public class AccountTokenCheckContainer : MonoBehaviour
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "account/token_check";
        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static AccountTokenCheckResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<AccountTokenCheckResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(string app_version, int device_platform, string device_uuid, string character_uuid, string device_location, string account_token)
        {
            BaseRequestData data = new BaseRequestData();

            // The BaseRequestData constructor already adds app_version, device_platform,
            // device_uuid, character_uuid and account_token. These five keys therefore appear
            // twice in the form, with the constructor's values first.
            data.AddField("app_version", app_version);
            data.AddField("device_platform", device_platform);
            data.AddField("device_uuid", device_uuid);
            data.AddField("character_uuid", character_uuid);
            data.AddField("device_location", device_location);
            data.AddField("account_token", account_token);
            return data;
        }
    }

    [System.Serializable]
    public class AccountTokenCheckResponse : BaseResponse
    {
        public AccountTokenCheckData __dat;
    }
    [System.Serializable]
    public class AccountTokenCheckData
    {
        public bool enable = false;
        public string result = "";
        public string serverTime = "";
    }

}
