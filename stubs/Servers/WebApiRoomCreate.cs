// Stands in for the game web API's room settings that room/create keeps (profile, capacity, public grade, public
// start), the room answers' password for its owner only, and the endpoints of the room create popup's sub-screens,
// password rooms, event rooms, ticket areas and ticket codes. State lives in memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        public partial class Room
        {
            public string roomProfile = "", publicStarted = "";
            public int roomJoinMaxNum = 30, publicGrade = 30;
        }

        /// <summary>The account of the call being answered on this thread (set by Auth).</summary>
        [ThreadStatic] static Account caller;

        /// <summary>The settings room/create sends, kept in the new room.</summary>
        static void Kept(Room r, WebApiRequest req)
        {
            r.roomProfile = req["room_profile"] ?? "";
            r.roomJoinMaxNum = int.Parse(req["join_max_num"] ?? "30");
            r.publicGrade = int.Parse(req["public_grade"] ?? "30");
            if (long.TryParse(req["public_started_timestamp"], out var t))
                r.publicStarted = DateTimeOffset.FromUnixTimeSeconds(t).ToOffset(TimeSpan.FromHours(9)).ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
