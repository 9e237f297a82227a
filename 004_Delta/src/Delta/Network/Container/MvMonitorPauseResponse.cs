/*
 * Defines the pause reply: result, a long server time, status, and float start and pause times.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// 動画モニター停止
    /// </summary>
    [Serializable]
    public class GetMvMonitorPauseResponse : BaseResponse
    {
        public RoomMvMonitorPauseResourceData __dat;
    }
    /// <summary>
    /// 動画モニター停止リクエスト
    /// </summary>
    [Serializable]
    public class RoomMvMonitorPauseResourceData
    {
        public string result;
        public long serverTime;
        public int status;
        public float  startTime;
        public float  pauseTime;
    }
}
