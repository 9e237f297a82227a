/*
 * Requests the payment limit for a currency code from payment/limit and parses billingAmount and
 * billingLimit. GetResponse reads WebRequestManager's shared JsonText rather than a passed string,
 * so it must run while that text still holds this reply.
 */
using UnityEngine;
using Delta.Network.WebRequest;
using System;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    public class UserPaymentLimitContainer
    {
        public const string URL = "payment/limit";

        public static UserPaymentLimitResponse GetResponse()
        {
            return JsonUtility.FromJson<UserPaymentLimitResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
        }

        public static BaseRequestData GetRequestData(string currencyCode)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("currency", currencyCode);

            return requestData;
        }
    }

    [System.Serializable]
    public class UserPaymentLimitResponse : BaseResponse
    {
        public UserPaymentLimitData __dat;
    }

    [System.Serializable]
    public class UserPaymentLimitData
    {
        public int billingAmount;   // 決済上限額
        public int billingLimit;    // 利用額
    }
}
