/*
 * Leaves a voice channel through voice/channel/leave, identifying it by channel type, room id and
 * channel id. Request builds the body and sends it through WebRequestManager. It then parses the
 * shared JsonText in the success lambda and passes the failure action on unchanged.
 */
using Delta.Network.WebRequest;
using System;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    public class VoiceChannelLeaveContainer
    {
        public const string URL = "voice/channel/leave";

        public static VoiceChannelLeaveResponse GetResponse(string json)
        {
            return UnityEngine.JsonUtility.FromJson<VoiceChannelLeaveResponse>(json);
        }

        public static BaseRequestData GetRequestData(VoiceChannelType channel_type, int room_id, string channel_id)
        {
            BaseRequestData requestData = new BaseRequestData();
            // Uses the same three fields and the same int cast as the join request, without
            // join_mode or join_max.
            requestData.AddField("channel_type", (int)channel_type);
            requestData.AddField("room_id", room_id);
            requestData.AddField("channel_id", channel_id);
            return requestData;
        }

        public static void Request(
            VoiceChannelType channel_type,
            int room_id,
            string channel_id,
            Action<VoiceChannelLeaveResponse> success,
            Action<int, ErrorContainer> failure)
        {
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(URL,
                WebRequestManager.ReceiveType.Json, GetRequestData(channel_type, room_id, channel_id),
            () =>
            {
                var response = GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // A null success action is skipped after parsing.
                success?.Invoke(response);
            }, failure);
        }
    }
}
