/*
 * Requests social/url/get/ with no fields and parses a reply carrying result, url, state and hash.
 * The state and hash it returns match the state and hash parameters that the create-link and
 * result requests take. Its response declares __dat and __err directly instead of extending
 * BaseResponse, and url, state and hash start as empty strings.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class SocialRedirectUrlContainer : MonoBehaviour
    {
        public const string URL = "social/url/get/";

        public static SocialRedirectUrlResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<SocialRedirectUrlResponse>(json);
        }

        // nullが入っていると通信エラーになるため、空の連想配列を返します
        public static BaseRequestData GetRequestData()
        {
            BaseRequestData requestData = new BaseRequestData();
            return requestData;
        }
    }

    [System.Serializable]
    public class SocialRedirectUrlResponse
    {
        public SocialRedirectUrlData __dat;
        public ErrorContainer __err;
    }

    [System.Serializable]
    public class SocialRedirectUrlData
    {
        public string result;
        public string url = "";  // 連携の場合にのみ格納される
        public string state = "";
        public string hash = "";
    }
}
