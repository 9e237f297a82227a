/*
 * Sends a tip item to a target character in a room through tip/use and reads back a tipValue.
 * GetResponse parses WebRequestManager's shared JsonText instead of a passed string, so it has to
 * be called while that text still holds this request's reply.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class UseTipContainer
    {
        public const string URL = "tip/use";

        public static UseTipResponse GetResponse()
        {
            return JsonUtility.FromJson<UseTipResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
        }

        public static BaseRequestData GetRequestData(string targetId, string roomUuid, int itemId)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("target_character_uuid", targetId);
            requestData.AddField("room_uuid", roomUuid);
            requestData.AddField("item_id", itemId);

            return requestData;
        }
    }

    [System.Serializable]
    public class UseTipResponse : BaseResponse
    {
        public UseTipResult __dat;
    }

    [System.Serializable]
    public class UseTipResult
    {
        public int tipValue;
    }
}
