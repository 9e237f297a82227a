/*
 * Asks voice/channel/get about a target character's voice channels and returns them as channelType
 * and channelId pairs. Request builds the single-field body and sends it through
 * WebRequestManager. It then parses the manager's shared JsonText in the success lambda. The
 * failure action is handed to StartRequest as is.
 */
using Delta.Network.WebRequest;
using System;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    public class VoiceChannelGetContainer
    {
        public const string URL = "voice/channel/get";

        public static VoiceChannelGetResponse GetResponse(string json)
        {
            return UnityEngine.JsonUtility.FromJson<VoiceChannelGetResponse>(json);
        }

        public static BaseRequestData GetRequestData(string target_character_uuid)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("target_character_uuid", target_character_uuid);
            return requestData;
        }

        public static void Request(
            string target_character_uuid,
            Action<VoiceChannelGetResponse> success,
            Action<int, ErrorContainer> failure)
        {
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(URL,
                WebRequestManager.ReceiveType.Json, GetRequestData(target_character_uuid),
            () =>
            {
                var response = GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // A null success action is skipped after parsing.
                success?.Invoke(response);
            }, failure);
        }
    }

    [System.Serializable]
    public class VoiceChannelGetResponse : BaseResponse
    {
        public VoiceChannelGetData __dat;
    }

    [System.Serializable]
    public class VoiceChannelGetData
    {
        public JoinVoiceChannelInfo[] list;
    }

    [System.Serializable]
    public class JoinVoiceChannelInfo
    {
        /// <summary>
        /// channelType arrives as a plain int, while the join and leave requests send a
        /// VoiceChannelType cast to int.
        /// </summary>
        public int channelType;
        public string channelId;
    }
}
