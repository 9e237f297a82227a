/*
 * Requests direct_message/user_message_log with no parameters. It parses a reply whose __dat holds
 * a DirectMessageInfo array under the same directMassageList key as the list endpoint.
 */
using UnityEngine;
using IwSdk.Component;
using System;
using Delta.Network;

namespace Delta.Network.Container
{
    [Serializable]
    public class DirectMessageUserMsgLogDat
    {
        public DirectMessageInfo[] directMassageList = null;
    }

    [Serializable]
    public class DirectMessageUserMsgLogResponse : BaseResponse
    {
        public DirectMessageUserMsgLogDat __dat = null;
    }

    public class DirectMessageUserMsgLogContainer
    {
        public const string URL = "direct_message/user_message_log";

        public static DirectMessageUserMsgLogResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<DirectMessageUserMsgLogResponse>(json);
        }

        public static BaseRequestData GetRequestData()
        {
            // Builds a fresh, empty request on each call; no target uuid is sent, unlike the list
            // endpoint.
            return new BaseRequestData();
        }
    }
}
