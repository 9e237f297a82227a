// Stands in for the game web API's calls 004 makes on entering a room's world: the gimmick content list
// (gimmick_content/list: the contents set on a room's gimmicks, WebApiContent.cs, and its voice chat (no-speaker)
// areas), the event's web filtering of the room (event/gimmick_detail: its black and white lists of URLs) and the
// player's mission progress there (mission/list). State per room in memory for the run.
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>A gimmick's voice chat area setting in a room; isEnable 1 lets its users speak.</summary>
        public class GimmickVoiceChatArea
        {
            public int roomId;
            public string gimmickName;
            public int gimmickId;
            public int isEnable;
        }

        /// <summary>A URL an event's room lets its web gimmicks open (white) or not (black).</summary>
        public class WebFilter
        {
            public string roomUuid, url;
            public int eventId;
            public bool allowed;
        }

        /// <summary>A player's progress on a mission key (and sub key) of an event's room.</summary>
        public class Mission
        {
            public string characterUuid, key, subKey = "";
            public int eventId, roomId, point, count;
        }

        public static readonly List<GimmickVoiceChatArea> GimmickVoiceChatAreas = new List<GimmickVoiceChatArea>();
        public static readonly List<WebFilter> WebFilters = new List<WebFilter>();
        public static readonly List<Mission> Missions = new List<Mission>();

        [WebApi("gimmick_content/list")]
        static object GimmickContentList(WebApiRequest req)
        {
            Auth(req);
            int roomId = int.Parse(req["room_id"]);
            lock (netGate)
            {
                return new
                {
                    gimmickPdf = ContentsOf(roomId, 1, "gimmickPdfContentList"), gimmickMovieOnDemand = ContentsOf(roomId, 2, "gimmickMovieOnDemandContentList"),
                    gimmickMovieLive = ContentsOf(roomId, 3, "gimmickMovieLiveContentList"), gimmickWebview = ContentsOf(roomId, 4, "gimmickWebviewContentList"),
                    gimmickBrowser = ContentsOf(roomId, 5, "gimmickBrowserContentList"), gimmickImage = ContentsOf(roomId, 6, "gimmickImageContentList"),
                    gimmickShareCamera = ContentsOf(roomId, 7, "gimmickShareCameraContentList"),
                    gimmickVoiceChatArea = GimmickVoiceChatAreas.Where(a => a.roomId == roomId).Select(a => new { a.gimmickName, a.gimmickId, a.isEnable }).ToArray(),
                };
            }
        }

        [WebApi("event/gimmick_detail")]
        static object EventGimmickDetail(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                var filters = WebFilters.Where(f => f.roomUuid == req["room_uuid"] && f.eventId.ToString() == req["event_id"]).ToArray();
                return new
                {
                    evetWebFilteringInfo = new
                    {
                        blackList = filters.Where(f => !f.allowed).Select(f => f.url).ToArray(),
                        whiteList = filters.Where(f => f.allowed).Select(f => f.url).ToArray(),
                    },
                };
            }
        }

        [WebApi("mission/list")]
        static object MissionList(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
                return new
                {
                    missionList = Missions.Where(m => m.characterUuid == a.characterUuid && m.eventId.ToString() == req["event_id"] && m.roomId.ToString() == req["room_id"])
                        .Select(m => new { m.key, m.subKey, m.point, m.count }).ToArray(),
                };
        }
    }
}
