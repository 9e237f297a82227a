/*
 * Defines the status reply; startTime, nowTime and syncTime are longs and pauseTime is a float,
 * whereas the play, pause and stop replies hold startTime as a float.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// 動画モニターステータス取得
    /// </summary>
    [Serializable]
    public class GetMvMonitorStatusResponse : BaseResponse
    {
        public RoomMvMonitorStatusResourceData __dat;
    }
    /// <summary>
    /// 動画モニターステータスリクエスト
    /// </summary>
    [Serializable]
    public class RoomMvMonitorStatusResourceData
    {
        public string result;
        public long serverTime;
        public int status;
        public long  startTime;
        public float pauseTime;
        public long  nowTime;
        public long  syncTime;
    }
}
