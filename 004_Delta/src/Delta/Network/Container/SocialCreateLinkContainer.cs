/*
 * Builds the social/create_link/ request from a device password, a device location, a state and a
 * hash, and parses its reply. The response type does not extend BaseResponse. It declares __dat
 * and __err itself, so an error arrives in its own __err field and the status int arrives in
 * __dat.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class SocialCreateLinkContainer : MonoBehaviour
    {
        public const string URL = "social/create_link/";

        public static SocialCreateLinkResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<SocialCreateLinkResponse>(json);
        }

        public static BaseRequestData GetRequestData(string devicePassword, string deviceLocation, string state, string hash)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("device_password", devicePassword);
            requestData.AddField("device_location", deviceLocation);
            // state and hash are sent exactly as the caller passes them, with no check here.
            requestData.AddField("state", state);
            requestData.AddField("hash", hash);
            return requestData;
        }
    }

    [System.Serializable]
    public class SocialCreateLinkResponse
    {
        public SocialCreateLinkData __dat;
        public ErrorContainer __err;
    }

    [System.Serializable]
    public class SocialCreateLinkData
    {
        public int status;
    }
}
