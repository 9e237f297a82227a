/*
 * Builds the request for the voice channel list endpoint, sends it through WebRequestManager and
 * parses the JSON reply into VoiceChannelListResponse. Its __dat carries an array of channels with
 * type, ID and join counts. Request ties the steps together: it builds the fields with
 * GetRequestData, and on success it reads WebRequestManager.Instance.JsonText and hands the parsed
 * response to the caller.
 */
using Delta.Network.WebRequest;
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class VoiceChannelListContainer
    {
        /// <summary>URL情報</summary>
        public const string URL = "voice/channel/list";

        /// <summary>
        /// HTTP通信で受け取ったjson文字列をVoiceChannelListResponseに変換
        /// </summary>
        public static VoiceChannelListResponse GetResponse(string json)
        {
            // JsonUtility maps JSON keys onto the public fields of the Serializable classes below
            // by name.
            VoiceChannelListResponse response = JsonUtility.FromJson<VoiceChannelListResponse>(json);

            return response;
        }

        /// <summary>
        /// パラメータなどのリクエスト用データ作成
        /// </summary>
        public static BaseRequestData GetRequestData(VoiceChannelType channel_type, int room_id, string channel_id)
        {
            BaseRequestData requestData = new BaseRequestData();

            // The enum is sent as its integer value.
            requestData.AddField("channel_type", (int)channel_type);
            requestData.AddField("room_id", room_id);
            // channel_id is added only when non-empty, so a null or empty ID sends just the type
            // and room.
            if (!string.IsNullOrEmpty(channel_id))
            {
                requestData.AddField("channel_id", channel_id);
            }

            return requestData;
        }

        /// <summary>
        /// RPCの送受信など
        /// </summary>
        public static void Request(VoiceChannelType channel_type, int room_id, string channel_id
            , Action<VoiceChannelListResponse> success, Action<int, ErrorContainer> failure)
        {
            // The caller's failure callback is passed straight to StartRequest, and success may be
            // null because it is invoked with the null-conditional operator.
            WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json
                , GetRequestData(channel_type, room_id, channel_id)
                , () =>
                {
                    VoiceChannelListResponse response = GetResponse(WebRequestManager.Instance.JsonText);
                    success?.Invoke(response);
                }, failure);
        }
    }

    [Serializable]
    public class VoiceChannelListResponse : BaseResponse
    {
        public VoiceChannelListData __dat;
    }

    [Serializable]
    public class VoiceChannelListData
    {
        /// <summary>ボイスチャンネル一覧</summary>
        public VoiceChannelInfo[] list;
    }

    [Serializable]
    public class VoiceChannelInfo
    {
        /// <summary>チャンネルタイプ</summary>
        public int channelType;

        /// <summary>チャンネル識別ID</summary>
        public string channelId;

        /// <summary>参加者数</summary>
        public int joinCount;

        /// <summary>参加最大数</summary>
        public int joinMax;
    }
}
