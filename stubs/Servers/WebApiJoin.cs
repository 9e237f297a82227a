// Stands in for the game web API's gimmick content list that 004 fetches on entering a room (gimmick_content/list):
// the contents set on a room's gimmicks. Only the voice chat (no-speaker) areas are kept here, per room, in memory
// for the run; the other content lists are empty.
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

        public static readonly List<GimmickVoiceChatArea> GimmickVoiceChatAreas = new List<GimmickVoiceChatArea>();

        [WebApi("gimmick_content/list")]
        static object GimmickContentList(WebApiRequest req)
        {
            Auth(req);
            int roomId = int.Parse(req["room_id"]);
            lock (netGate)
            {
                var none = new object[0];
                return new
                {
                    gimmickPdf = none, gimmickMovieOnDemand = none, gimmickMovieLive = none, gimmickWebview = none, gimmickBrowser = none, gimmickImage = none,
                    gimmickShareCamera = none,
                    gimmickVoiceChatArea = GimmickVoiceChatAreas.Where(a => a.roomId == roomId).Select(a => new { a.gimmickName, a.gimmickId, a.isEnable }).ToArray(),
                };
            }
        }
    }
}
