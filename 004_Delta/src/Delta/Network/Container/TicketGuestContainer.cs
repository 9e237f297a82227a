/*
 * Requests the free guest ticket from /ticket/guest with an empty field set and parses the reply.
 * Its __dat holds a single EventTicketInfo rather than an array. The caller passes the JSON text
 * to GetResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    /// <summary>
    /// 無料ゲストチケット
    /// </summary>
    public class TicketGuestContainer
    {
        public const string URL = "/ticket/guest";

        public static TicketGuestResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<TicketGuestResponse>(json);
        }

        public static BaseRequestData GetRequestData()
        {
            BaseRequestData requestData = new BaseRequestData();

            return requestData;
        }
    }

    [System.Serializable]
    public class TicketGuestResponse : BaseResponse
    {
        public TicketGuestResourceData __dat;
    }

    [System.Serializable]
    public class TicketGuestResourceData
    {
        // 無料ゲストチケット情報群
        public EventTicketInfo eventTicketInfo;
    }
}
