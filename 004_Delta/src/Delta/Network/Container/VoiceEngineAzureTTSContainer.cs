/*
 * Sends four string fields to the endpoint in URL through WebRequestManager and parses the JSON
 * reply into VoiceEngineAzureTTSResponse, whose __dat holds voice and result strings and a server
 * time. Request builds the fields with GetRequestData. On success it parses
 * WebRequestManager.Instance.JsonText and hands the result to the caller.
 */
using Delta.Network.WebRequest;
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class VoiceEngineAzureTTSContainer
    {
        /// <summary>URL情報</summary>
        public const string URL = "azuretts/get";

        /// <summary>
        /// HTTP通信で受け取ったjson文字列をVoiceEngineAzureTTSResponseに変換
        /// </summary>
        public static VoiceEngineAzureTTSResponse GetResponse(string json)
        {
            VoiceEngineAzureTTSResponse response = JsonUtility.FromJson<VoiceEngineAzureTTSResponse>(json);

            return response;
        }

        /// <summary>
        /// パラメータなどのリクエスト用データ作成
        /// </summary>
        public static BaseRequestData GetRequestData(string header_content_type, string header_output_format, string header_user_agent, string body)
        {
            BaseRequestData requestData = new BaseRequestData();

            // All four fields are added unconditionally, unlike the optional channel_id in the
            // channel list request.
            requestData.AddField("header_content_type", header_content_type);
            requestData.AddField("header_output_format", header_output_format);
            requestData.AddField("header_user_agent", header_user_agent);
            requestData.AddField("body", body);

            return requestData;
        }

        /// <summary>
        /// RPCの送受信など
        /// </summary>
        public static void Request(string header_content_type, string header_output_format, string header_user_agent, string body
            , Action<VoiceEngineAzureTTSResponse> success, Action<int, ErrorContainer> failure)
        {
            WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json
                , GetRequestData(header_content_type, header_output_format, header_user_agent, body)
                , () =>
                {
                    VoiceEngineAzureTTSResponse response = GetResponse(WebRequestManager.Instance.JsonText);
                    success?.Invoke(response);
                }, (errorCode, container) =>
                {
                    // The caller's handler runs first and FailedNextRequest follows; the manager
                    // call is reached even when failure is null.
                    failure?.Invoke(errorCode, container);

                    WebRequestManager.Instance.FailedNextRequest();
                });
        }

        /// <summary>
        /// Matches the Action&lt;int, ErrorContainer&gt; failure signature, so it can be passed to
        /// Request; it logs only the code and ignores the container.
        /// </summary>
        public static void ErrorHandling(int errCode, ErrorContainer container)
        {
            Debug.LogError(errCode);
        }
    }

    [Serializable]
    public class VoiceEngineAzureTTSResponse : BaseResponse
    {
        public VoiceEngineAzureTTSData __dat;
    }

    [Serializable]
    public class VoiceEngineAzureTTSData
    {
        /// <summary>
        /// "def" and -1 are the values a newly constructed instance starts with.
        /// </summary>
        public string voice = "def";
        public string result = "def";
        public int serverTime = -1;
    }
}
