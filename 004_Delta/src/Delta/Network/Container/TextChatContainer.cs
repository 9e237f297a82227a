/*
 * Sends one chat message to chat/send, addressed by room id, target character uuid, a near-cast
 * offset and an is_broadcast int. The reply is read through BaseResponse with an empty __dat
 * class. GetResponse takes no argument and parses WebRequestManager's shared JsonText, so it must
 * run before another request replaces that text.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class TextChatContainer
    {
        public const string URL = "chat/send";

        public static TextChatResponse GetResponse()
        {
            return JsonUtility.FromJson<TextChatResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
        }

        public static BaseRequestData GetRequestData(int roomId, string targetId, int nearcastOffset, int isBroadcast, string chatText)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("room_id", roomId);
            requestData.AddField("target_character_uuid", targetId);
            requestData.AddField("near_cast_offset", nearcastOffset);
            requestData.AddField("is_broadcast", isBroadcast);
            requestData.AddField("chat_text", chatText);

            return requestData;
        }
    }

    [System.Serializable]
    public class TextChatResponse : BaseResponse
    {
        public TCResponseData __dat;
    }

    [System.Serializable]
    public class TCResponseData
    {

    }
}
