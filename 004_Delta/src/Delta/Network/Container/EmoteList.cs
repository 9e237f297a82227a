using System;
using IwSdk.Component;
using UnityEngine;
using Delta.Network.WebRequest;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    /// <summary>
    /// A one-shot loader for the emote list. The raw JSON of the first successful reply is cached
    /// in jsonData.
    /// </summary>
    public static class EmoteList
    {
        public const string URL = "/emote/list";

        /// <summary>
        /// Public and static, so it persists across calls and can be reset from outside.
        /// </summary>
        public static bool once = false;
        public static string jsonData = "";

        public static EmoteListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<EmoteListResponse>(json);
        }

        public static BaseRequestData GetRequestData()
        {
            return new BaseRequestData();
        }


        /// <summary>
        /// Only the first call sends a request. Every later call does nothing and its callback is
        /// never run, unless that request failed: once is then cleared so a later call sends again.
        /// </summary>
        public static void Request(Action<EmoteListResponse> success = null)
        {
            if (once == false)
            {
                once = true;
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, GetRequestData(),
                    () =>
                    {
                        // The callback runs before jsonData is stored, so during the callback
                        // jsonData does not yet hold this reply.
                        if (success != null) success(GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText));
                        jsonData = SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText;
                    },
                    new Action<int, ErrorContainer>((code, error) => { once = false; EmoteError.ErrorHandling(code, error); })
                );
            }
        }
    }
}
