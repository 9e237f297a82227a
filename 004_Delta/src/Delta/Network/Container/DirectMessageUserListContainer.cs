/*
 * Fetches the list of direct-message conversations. The request carries no fields, and each
 * sessionList entry pairs the other user's profile and relation flags with the last message
 * exchanged.
 */
using UnityEngine;
using IwSdk.Component;
using System;
using Delta.Network;

namespace Delta.Network.Container
{
    [Serializable]
    public class DirectMessageSessionUserInfo
    {
        public string characterUuid = "usr_0000-0000-0000-0000-0000";
        public int characterId = 0;
        public string name = "";
        public int gender = 0;
        public string profile = "";
        public string avatarBinaryCode;
        public int friendStatus = 9;
        public bool isBlocked = false;
        public bool isMuted = false;
        public bool isFavorite = false;
    }
    [Serializable]
    public class DirectMessageUserInfo
    {
        public DirectMessageSessionUserInfo sessionUser;
        /// <summary>
        /// lastMessage has the same DirectMessageInfo shape as an entry of the message list
        /// endpoint.
        /// </summary>
        public DirectMessageInfo lastMessage;
    }
    [Serializable]
    public class DirectMessageUserListDat
    {
        public DirectMessageUserInfo[] sessionList;
    }

    [Serializable]
    public class DirectMessageUserListResponse : BaseResponse
    {
        public DirectMessageUserListDat __dat = null;
    }

    public class DirectMessageUserListContainer
    {
        public const string URL = "direct_message/user_list";

        public static DirectMessageUserListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<DirectMessageUserListResponse>(json);
        }

        /// <summary>
        /// Returns a new, empty BaseRequestData on each call, because the endpoint takes no
        /// parameters.
        /// </summary>
        public static BaseRequestData GetRequestData()
        {
            return new BaseRequestData();
        }
    }
}
