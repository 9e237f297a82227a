/*
 * Sends a bot name, a user name and a user message to morika_talk/get_text, then hands the parsed
 * GenerateMessageGeneralTalkerResponse to a callback. Request ties GetRequestData and GetResponse
 * together through WebRequestManager.
 */
using System;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GenerateMessageGeneralTalkerContainer
    {
        public const string URL = "morika_talk/get_text";

        public static GenerateMessageGeneralTalkerResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GenerateMessageGeneralTalkerResponse>(json);
        }


        public static BaseRequestData GetRequestData(string bot_name, string user_name, string user_msg_text)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("bot_name", bot_name);
            requestData.AddField("user_name", user_name);
            requestData.AddField("user_msg_text", user_msg_text);
            return requestData;
        }

        /// <summary>
        /// On success the reply is parsed from WebRequestManager's JsonText inside the callback and
        /// passed to success, which may be null. failure is handed to the manager unchanged, so
        /// error handling rests entirely with the caller.
        /// </summary>
        public static void Request(string bot_name, string user_name, string user_msg_text,
            Action<GenerateMessageGeneralTalkerResponse> success, Action<int, ErrorContainer> failure)
        {
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json,
                GetRequestData(bot_name, user_name, user_msg_text),
                () =>
                {
                    GenerateMessageGeneralTalkerResponse res = GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    success?.Invoke(res);
                }, failure);
        }
    }
}
