/*
 * Joins a voice channel through voice/channel/join and reports the resulting status and member
 * counts. Request hands its five arguments to GetRequestData, which casts the two enums to int
 * before adding them. It then sends the body through WebRequestManager and parses the shared
 * JsonText for the success action. Failure goes to StartRequest unchanged.
 */
using Delta.Network.WebRequest;
using System;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    public class VoiceChannelJoinContainer
    {
        public const string URL = "voice/channel/join";

        public static VoiceChannelJoinResponse GetResponse(string json)
        {
            return UnityEngine.JsonUtility.FromJson<VoiceChannelJoinResponse>(json);
        }

        public static BaseRequestData GetRequestData(VoiceChannelType channel_type, int room_id ,string channel_id, JoinVoiceChannelMode join_mode, int join_max)
        {
            BaseRequestData requestData = new BaseRequestData();
            // The enums are sent as their underlying int values, so renumbering VoiceChannelType
            // or JoinVoiceChannelMode changes what the server receives.
            requestData.AddField("channel_type", (int)channel_type);
            requestData.AddField("room_id", room_id);
            requestData.AddField("channel_id", channel_id);
            requestData.AddField("join_mode", (int)join_mode);
            requestData.AddField("join_max", join_max);
            return requestData;
        }

        public static void Request(
            VoiceChannelType channel_type,
            int room_id,
            string channel_id,
            JoinVoiceChannelMode join_mode,
            int join_max,
            Action<VoiceChannelJoinResponse> success,
            Action<int, ErrorContainer> failure)
        {
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(URL,
                WebRequestManager.ReceiveType.Json, GetRequestData(channel_type, room_id, channel_id, join_mode, join_max),
            () =>
            {
                var response = GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // A null success action is skipped after parsing.
                success?.Invoke(response);
            }, failure);
        }
    }

    [System.Serializable]
    public class VoiceChannelJoinResponse : BaseResponse
    {
        public VoiceChannelJoinData __dat;
    }

    [System.Serializable]
    public class VoiceChannelJoinData
    {
        public int status;
        public int joinCount;
        /// <summary>
        /// joinMax is read from the reply separately from the join_max the request sent.
        /// </summary>
        public int joinMax;
    }
}
