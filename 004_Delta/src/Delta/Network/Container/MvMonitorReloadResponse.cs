/*
 * Defines the reload reply: result, server time and a single RoomMvMonitorResource, the same entry
 * type the monitor-list reply returns in an array.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// 動画モニター再読み込み
    /// </summary>
    [Serializable]
    public class GetMvMonitorReloadResponse : BaseResponse
    {
        public RoomMvMonitorResourceData __dat;
    }
    /// <summary>
    /// 動画モニター再読み込みリクエスト
    /// </summary>
    [Serializable]
    public class RoomMvMonitorResourceData
    {
        public string                 result;
        public long                   serverTime;
        public RoomMvMonitorResource  monitor;
    }
}
