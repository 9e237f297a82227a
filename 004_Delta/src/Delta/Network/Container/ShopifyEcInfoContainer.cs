/*
 * Asks the shop/url endpoint about one merchandise URL, which is sent as the url field. The reply
 * parses into ShopifyEcInfoData with a result string, a serverTime int and a url. The caller
 * supplies the JSON text to GetResponse.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class ShopifyEcInfoContainer : MonoBehaviour
    {
        public const string URL = "shop/url";
        public static ShopifyEcInfoResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<ShopifyEcInfoResponse>(json);
        }

        public static BaseRequestData GetRequestData(string merchandiseurl)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("url", merchandiseurl);

            return requestData;
        }
    }

    [System.Serializable]
    public class ShopifyEcInfoResponse : BaseResponse
    {
        public ShopifyEcInfoData __dat;
    }

    [System.Serializable]
    public class ShopifyEcInfoData
    {
        public string result;
        public int serverTime;
        public string url;
    }
}
