/*
 * Queries social/get/ with the same four fields as the create-link request: device password,
 * device location, state and hash. It parses whether an account is linked, along with a type and
 * an id. The response declares __dat and __err itself instead of inheriting BaseResponse. The type
 * and id fields start as empty strings.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class SocialResultContainer : MonoBehaviour
    {
        public const string URL = "social/get/";

        public static SocialResultResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<SocialResultResponse>(json);
        }

        public static BaseRequestData GetRequestData(string devicePassword, string deviceLocation, string state, string hash)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("device_password", devicePassword);
            requestData.AddField("device_location", deviceLocation);
            requestData.AddField("state", state);
            requestData.AddField("hash", hash);
            return requestData;
        }
    }

    [System.Serializable]
    public class SocialResultResponse
    {
        public SocialResultData __dat;
        public ErrorContainer __err;
    }

    [System.Serializable]
    public class SocialResultData
    {
        public bool isLinked;
        public string type = "";
        public string id = "";
    }
}
