/*
 * Defines the play reply, with the same fields as the pause and stop replies: result, server time,
 * status, and float start and pause times.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// 動画モニター再生
    /// </summary>
    [Serializable]
    public class GetMvMonitorPlayResponse : BaseResponse
    {
        public RoomMvMonitorPlayResourceData __dat;
    }
    /// <summary>
    /// 動画モニター再生リクエスト
    /// </summary>
    [Serializable]
    public class RoomMvMonitorPlayResourceData
    {
        public string result;
        public long serverTime;
        public int status;
        public float  startTime;
        public float  pauseTime;
    }
}
