/*
 * Marks direct messages as read. GetRequestData sends the target uuid plus all message ids
 * flattened into one comma-separated field, and GetResponse parses a reply whose __dat is empty.
 */
using UnityEngine;
using IwSdk.Component;
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class DirectMessageReadDat
    {
    }

    [Serializable]
    public class DirectMessageReadResponse : BaseResponse
    {
        public DirectMessageReadDat __dat = null;
    }

    public class DirectMessageReadContainer
    {
        public const string URL = "direct_message/read";
        
        public static DirectMessageReadResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<DirectMessageReadResponse>(json);
        }

        public static BaseRequestData GetRequestData(string targetCharacterUuid, int[] directMessageIds)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("target_character_uuid", targetCharacterUuid);

            // Ids are joined with commas and no trailing separator: {3, 7, 9} becomes "3,7,9" and
            // {5} becomes "5". A null or empty array still sends direct_message_ids, as an empty
            // string.
            string ids = "";
            if (directMessageIds != null && directMessageIds.Length > 0)
            {
                ids = ids + directMessageIds[0].ToString();

                for (int i = 1; i < directMessageIds.Length; ++i)
                {
                    ids = ids + "," + directMessageIds[i].ToString();
                }
            }

            requestData.AddField("direct_message_ids", ids);

            return requestData;
        }
    }
}
