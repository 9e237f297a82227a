// Stands in for the game web API's video monitor endpoints the room's video screens call (VideoSelector): the room's
// monitors and their URLs (/monitor/list), a monitor's play state (/monitor/status) and the synced play, pause and
// stop (/monitor/play, /monitor/pause, /monitor/stop), each told to the room through the world server's message 2
// as the client's ReceiveMessage reads it. Times are Unix seconds. State lives in memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>A video monitor of a room: its URLs and stream type (0 live, else on demand); status 0 stopped, 1 playing, 2 paused.</summary>
        public class VideoMonitor
        {
            public ulong roomId;
            public string monitorId, windowsUrl = "", macUrl = "", iosUrl = "", androidUrl = "";
            public int streamType, status;
            public long startTime, syncTime;
            public float pauseTime;
        }

        public static readonly List<VideoMonitor> VideoMonitors = new List<VideoMonitor>();

        static long VideoNow => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static VideoMonitor FindMonitor(WebApiRequest req)
        {
            Auth(req);
            var m = VideoMonitors.FirstOrDefault(o => o.roomId.ToString() == req["room_id"] && o.monitorId == req["monitor_name"]);
            if (m == null) throw new WebApiError(ErrorNoRoom, "no such monitor");
            return m;
        }

        /// <summary>Tells the room a monitor's new state, in the form of the client's RECV_DATA.</summary>
        static void PushMonitor(WebApiRequest req, VideoMonitor m)
        {
            int.TryParse(req["event_id"], out int eventId);
            WorldServer.PushWorldMessage(m.roomId, 2, System.Text.Json.JsonSerializer.Serialize(new
            {
                event_id = eventId, room_id = m.roomId, m.status, monitor_name = m.monitorId,
                start_time = m.startTime, pause_time = m.pauseTime, length = 0f, sync_time = m.syncTime,
            }));
        }

        [WebApi("monitor/list")]
        static object MonitorList(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
                return new
                {
                    result = "OK", serverTime = VideoNow,
                    list = VideoMonitors.Where(m => m.roomId.ToString() == req["room_id"]).Select(m => new
                    {
                        m.monitorId, m.streamType, m.iosUrl, m.androidUrl, m.windowsUrl, m.macUrl,
                        startTime = (float)m.startTime, m.pauseTime, timeLength = 0L, m.status,
                    }).ToArray(),
                };
        }

        [WebApi("monitor/status")]
        static object MonitorStatus(WebApiRequest req)
        {
            lock (netGate)
            {
                var m = FindMonitor(req);
                return new { result = "OK", serverTime = VideoNow, m.status, m.startTime, m.pauseTime, nowTime = VideoNow, m.syncTime };
            }
        }

        /// <summary>Plays from the paused point (0 after a stop); sync_time is when every client starts, 0 for at once.</summary>
        [WebApi("monitor/play")]
        static object MonitorPlay(WebApiRequest req)
        {
            lock (netGate)
            {
                var m = FindMonitor(req);
                long.TryParse(req["sync_time"], out long sync);
                (m.status, m.syncTime) = (1, sync);
                m.startTime = (sync != 0 ? sync : VideoNow) - (long)m.pauseTime;
                PushMonitor(req, m);
                return new { result = "OK", serverTime = VideoNow, m.status, startTime = (float)m.startTime, m.pauseTime };
            }
        }

        [WebApi("monitor/pause")]
        static object MonitorPause(WebApiRequest req)
        {
            lock (netGate)
            {
                var m = FindMonitor(req);
                float.TryParse(req["pause_time"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float at);
                (m.status, m.pauseTime) = (2, at);
                PushMonitor(req, m);
                return new { result = "OK", serverTime = VideoNow, m.status, startTime = (float)m.startTime, m.pauseTime };
            }
        }

        [WebApi("monitor/stop")]
        static object MonitorStop(WebApiRequest req)
        {
            lock (netGate)
            {
                var m = FindMonitor(req);
                (m.status, m.pauseTime, m.syncTime) = (0, 0f, 0L);
                PushMonitor(req, m);
                return new { result = "OK", serverTime = VideoNow, m.status, startTime = (float)m.startTime, m.pauseTime };
            }
        }
    }
}
