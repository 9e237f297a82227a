/*
 * Builds and parses the direct_message/delete call. GetRequestData sends the target character's
 * uuid, the message id and a delete type as three fields. GetResponse parses a reply whose __dat
 * type has no fields, so only the BaseResponse part carries data.
 */
using UnityEngine;
using IwSdk.Component;
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class DirectMessageDeleteDat
    {
    }

    [Serializable]
    public class DirectMessageDeleteResponse : BaseResponse
    {
        public DirectMessageDeleteDat __dat = null;
    }

    public class DirectMessageDeleteContainer
    {
        public const string URL = "direct_message/delete";
        
        public static DirectMessageDeleteResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<DirectMessageDeleteResponse>(json);
        }

        public static BaseRequestData GetRequestData(string targetCharacterUuid, int directMessageId, int deleteType)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("target_character_uuid", targetCharacterUuid);
            requestData.AddField("direct_message_id", directMessageId);
            requestData.AddField("delete_type", deleteType);
            return requestData;
        }
    }
}
