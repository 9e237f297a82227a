/*
 * Defines the video-monitor list reply: per-monitor stream entries with one URL per platform and
 * timing values, plus a separate array of low-latency entries that carry signaling details.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// 動画モニター情報取得
    /// </summary>
    [Serializable]
    public class GetMvMonitorListResponse : BaseResponse
    {
        public RoomMvMonitorListResourceData __dat;
    }
    /// <summary>
    /// 動画モニターリンクリスト
    /// </summary>
    [Serializable]
    public class RoomMvMonitorListResourceData
    {
        public string result;
        public long serverTime;
        public RoomMvMonitorResource[] list;
        public LowLatencylist[] lowLatencyList;
    }
    [Serializable]
    public class RoomMvMonitorResource
    {
        public string monitorId;
        public int    streamType;
        public string iosUrl;
        public string androidUrl;
        public string windowsUrl;
        public string macUrl;
        /// <summary>
        /// startTime and pauseTime are floats here, while timeLength is a long; the reload reply
        /// also uses RoomMvMonitorResource.
        /// </summary>
        public float  startTime;
        public float  pauseTime;
        public long   timeLength;
        public int    status;
    }

    [Serializable]
    public class LowLatencylist
    {
        public string lowLatencyMonitorId;
        public string signalingUrl;
        public string channelId;
        public string signalingKey;
        public int status;
    }
}
