/*
 * Sends a birthday together with a currency code to profile/edit/birthday and reads back a
 * billingLimit. GetResponse takes no json argument and parses WebRequestManager's shared JsonText
 * instead, so it must be called while that text still holds this request's reply.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class SetBirthdayContainer
    {
        public const string URL = "profile/edit/birthday";

        public static SetBirthdayResponse GetResponse()
        {
            return JsonUtility.FromJson<SetBirthdayResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
        }

        public static BaseRequestData GetRequestData(string currencyCode, string birthday)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("currency", currencyCode);
            requestData.AddField("birthday", birthday);

            return requestData;
        }
    }

    [System.Serializable]
    public class SetBirthdayResponse : BaseResponse
    {
        public SetBirthdayData __dat;
    }

    [System.Serializable]
    public class SetBirthdayData
    {
        public int billingLimit;
    }
}
