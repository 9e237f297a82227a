/*
 * Holds the request and reply for direct_message/list. One target character uuid goes out, and the
 * reply's __dat carries the messages as DirectMessageInfo entries, the same type that the user
 * list and message log replies reuse.
 */
using UnityEngine;
using IwSdk.Component;
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class DirectMessageInfo
    {
        public int dataDirectMessageId = 0;
        public string directMessageText = "";
        public bool isMyMessage = false;
        public int status = 1;
        public int sendTimestamp = 0;
        public int elapsedTimestamp = 0;
    }

    [Serializable]
    public class DirectMessageListDat
    {
        /// <summary>
        /// JsonUtility fills this array only from a JSON key spelled exactly directMassageList, so
        /// the field must keep that spelling.
        /// </summary>
        public DirectMessageInfo[] directMassageList;
    }

    [Serializable]
    public class DirectMessageListResponse : BaseResponse
    {
        public DirectMessageListDat __dat = null;
    }

    public class DirectMessageListContainer
    {
        public const string URL = "direct_message/list";
        
        public static DirectMessageListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<DirectMessageListResponse>(json);
        }

        public static BaseRequestData GetRequestData(string targetCharacterUuid)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("target_character_uuid", targetCharacterUuid);
            return requestData;
        }
    }
}
