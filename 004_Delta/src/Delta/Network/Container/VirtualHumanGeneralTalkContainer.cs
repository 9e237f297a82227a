using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    /// <summary>
    /// MorikaのTalk補助
    /// </summary>
    public class VirtualHumanGeneralTalkContainer
    {
        /// <summary>
        /// Talkリクエスト用URL
        /// </summary>
        public const string URL = "morika_talk/get_text";

        /// <summary>
        /// レスポンス生成用関数
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static VirtualHumanGeneralTalkResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<VirtualHumanGeneralTalkResponse>(json);
        }

        /// <summary>
        /// リクエストデータ生成用の関数
        /// </summary>
        /// <param name="messages"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(string messages)
        {
            // messages is a single string; any structure inside it is up to the caller.
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("messages", messages);
            return requestData;
        }

        public static void Request(
            string messages,
            System.Action<VirtualHumanGeneralTalkResponse> success,
            System.Action<int, ErrorContainer> failure)
        {
            // Reads the shared JsonText inside the callback, so it must still belong to this
            // request. The failure parameter is passed on to StartRequest.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(URL,
                WebRequestManager.ReceiveType.Json, GetRequestData(messages),
               () =>
               {
                   var response = GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                   success?.Invoke(response);
               }, failure);
        }
    }

    /// <summary>
    /// VirtualHumanGeneralTalkContainerで使われるGeneralTalkのレスポンス構造体
    /// </summary>
    [System.Serializable]
    public class VirtualHumanGeneralTalkResponse : BaseResponse
    {
        public VirtualHumanGeneralTalkData __dat;
    }

    /// <summary>
    /// VirtualHumanGeneralTalkContainer用の構造体
    /// </summary>
    [System.Serializable]
    public class VirtualHumanGeneralTalkData
    {
        /// <summary>
        /// "def" and -1 remain when the keys are missing, which lets callers tell a missing value
        /// from a real one.
        /// </summary>
        public string msg = "def";
        public string result = "def";
        public int serverTime = -1;
    }
}
