/*
 * Defines the stop reply, which has the same fields as the pause reply: result, server time,
 * status, and float start and pause times.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// 動画モニター停止
    /// </summary>
    [Serializable]
    public class GetMvMonitorStopResponse : BaseResponse
    {
        public RoomMvMonitorStopResourceData __dat;
    }
    /// <summary>
    /// 動画モニター停止リクエスト
    /// </summary>
    [Serializable]
    public class RoomMvMonitorStopResourceData
    {
        public string result;
        public long serverTime;
        public int status;
        public float  startTime;
        public float  pauseTime;
    }
}
