/*
 * Sends one direct message. GetRequestData puts the target character's uuid and the text into two
 * fields, passing them on without trimming or length checks. GetResponse parses a reply whose
 * __dat is empty, so success is read from the BaseResponse part alone.
 */
using UnityEngine;
using IwSdk.Component;
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class DirectMessageSendDat
    {
    }

    [Serializable]
    public class DirectMessageSendResponse : BaseResponse
    {
        public DirectMessageSendDat __dat = null;
    }

    public class DirectMessageSendContainer
    {
        public const string URL = "direct_message/send";
        
        public static DirectMessageSendResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<DirectMessageSendResponse>(json);
        }

        public static BaseRequestData GetRequestData(string targetCharacterUuid, string directMessageText)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("target_character_uuid", targetCharacterUuid);
            requestData.AddField("direct_message_text", directMessageText);
            return requestData;
        }
    }
}
