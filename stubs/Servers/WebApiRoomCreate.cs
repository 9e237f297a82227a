// Stands in for the game web API's room settings that room/create keeps (profile, capacity, public grade, public
// start), the room answers' password for its owner only, room/allow's refusal of a locked room's missing or wrong password,
// the areas of event tickets (each a room, its joined count from the world server stand-in, the avatars it offers;
// room/join_info_list; a ticket of an event as its holder or another sees it, ticket/event_info), the events' publishing periods (event/publish_date), an event room's rankings (mission/ranking/list)
// and ticket codes
// (ticket/code/link), the search of event rooms and the worlds a room may be created in (my/world_list: the caller's uploads and the public worlds). State lives in
// memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Error code of room/allow for a locked room's missing or wrong password (ServerError.ERROR_WORLD_CAN_NOT_JOIN).</summary>
        public const int ErrorRoomLocked = -25005;

        public partial class Room
        {
            public string roomProfile = "", publicStarted = "";
            public int roomJoinMaxNum = 30, publicGrade = 30;
            /// <summary>The event whose area the room is (0: none).</summary>
            public int eventId;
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

        /// <summary>Error codes of ticket/code/link: a code already linked, an unknown code (the client's messages for them).</summary>
        public const int ErrorTicketCodeUsed = -35012, ErrorTicketCodeUnknown = -35013;

        /// <summary>An area of an event ticket: a room entered with the ticket's event id.</summary>
        public class Area
        {
            public string roomUuid, name, description = "";
            public int joinMax = 30;
            /// <summary>The avatars (binary codes of avatars the server holds) a user may enter the area as.</summary>
            public List<string> avatars = new List<string>();
            /// <summary>Whether the area allows the HUD's photo camera.</summary>
            public bool isScreenShotCameraEnabled;
        }

        public partial class Ticket
        {
            public List<Area> areas = new List<Area>();
            /// <summary>The event's bitrates of a camera chat and of a camera or screen shared on a panel (0: none set).</summary>
            public int cameraBitrate, panelBitrate;
        }

        /// <summary>A ticket code: the ticket it links to the account that enters it (once), and the room it leads to.</summary>
        public class TicketCode
        {
            public Ticket ticket;
            public string loginRoomUuid = "", linkedBy;
        }

        public static readonly Dictionary<string, TicketCode> TicketCodes = new Dictionary<string, TicketCode>();

        /// <summary>A ticket as the answers name it; its areas open to the caller (isPutInRoom) when the caller holds it.</summary>
        static object TicketInfo(Ticket t) => TicketInfo(t, true);

        static object TicketInfo(Ticket t, bool held) => new
        {
            t.eventId, t.name, t.startDate, t.endDate, t.thumbnailBinaryCode, t.periodSetting, t.eventStatus, ticketType = t.kind, t.isProfileExchange, t.cameraBitrate, t.panelBitrate,
            eventAreaInfos = t.areas.Select(a => Rooms.FirstOrDefault(r => r.roomUuid == a.roomUuid) is Room r ? AreaInfo(a, r, held) : null).Where(o => o != null).ToArray(),
        };

        /// <summary>The ticket of event_id as the caller sees it (the caller's own, else the event's), with its areas.</summary>
        [WebApi("ticket/event_info")]
        static object TicketEventInfo(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var held = Tickets.FirstOrDefault(t => t.owner == a.characterUuid && t.eventId.ToString() == req["event_id"]);
                var ticket = held ?? Tickets.FirstOrDefault(t => t.eventId.ToString() == req["event_id"]);
                return new { haveTicket = held != null, ticketURL = "", eventTicketInfo = ticket == null ? new object() : TicketInfo(ticket, held != null) };
            }
        }

        /// <summary>An area as the ticket answers name it: its room, and how many have joined it on the world server stand-in.</summary>
        static object AreaInfo(Area a, Room r, bool held = true)
        {
            int joined = WorldServer.Joined(r.roomId).Length;
            return new
            {
                id = r.roomId, r.roomId, a.name, a.description, thumbnailBinaryCode = "", r.roomUuid, r.binaryCode, r.binaryVersion, r.binarySize, r.needPassword,
                joinNum = joined, joinRealNum = joined, a.joinMax, startDate = "", endDate = "", isPutInRoom = held, r.nearDistance, r.farDistance, a.isScreenShotCameraEnabled,
                subBinaryInfo = new object[0], parallelInfos = new object[0], nearCastRanges = new object[0],
                eventAvatarInfos = a.avatars.Select(code => new { id = code, name = code, binaryCode = code, binaryVersion = 1 }).ToArray(),
            };
        }

        /// <summary>Event id -> the event's publishing period (start and end, "yyyy-MM-dd HH:mm:ss" in Japan's time) as its organiser set it.</summary>
        public static readonly Dictionary<int, (string start, string end)> EventPeriods = new Dictionary<int, (string, string)>();

        /// <summary>The publishing period of event_id (a ticket whose period follows the event's asks it; an event without one: no dates).</summary>
        [WebApi("event/publish_date")]
        static object EventPublishDate(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                var (start, end) = EventPeriods.TryGetValue(int.Parse(req["event_id"] ?? "0"), out var p) ? p : ("", "");
                return new { periodSetting = 0, startDate = start, endDate = end };
            }
        }

        /// <summary>Every ranking of the event's room (the Rankings of event_id/room_id), each ranked as mission/ranking/get ranks it, with the caller's own place.</summary>
        [WebApi("mission/ranking/list")]
        static object RankingList(WebApiRequest req)
        {
            string me = Auth(req).characterUuid, prefix = req["event_id"] + "/" + req["room_id"] + "/";
            return new
            {
                rankings = Rankings.Where(p => p.Key.StartsWith(prefix)).Select(p =>
                {
                    var list = p.Value.Select(e => new { name = e.Name, point = e.Point, rank = 1 + p.Value.Count(o => o.Point > e.Point), characterUuid = e.CharacterUuid }).OrderBy(e => e.rank).ToList();
                    return new { key = p.Key.Substring(prefix.Length), list, self = list.FirstOrDefault(e => e.characterUuid == me) ?? new { name = "", point = 0, rank = 0, characterUuid = me } };
                }).ToArray(),
            };
        }

        /// <summary>The joined counts of the areas of the caller's ticket for event_id, from the world server stand-in.</summary>
        [WebApi("room/join_info_list")]
        static object RoomJoinInfoList(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var ticket = Tickets.FirstOrDefault(t => t.owner == a.characterUuid && t.eventId.ToString() == req["event_id"]);
                var infos = (ticket?.areas ?? new List<Area>()).Select(ar => Rooms.FirstOrDefault(r => r.roomUuid == ar.roomUuid) is Room r
                    ? new { r.roomId, roomJoinNum = WorldServer.Joined(r.roomId).Length, roomJoinRealNum = WorldServer.Joined(r.roomId).Length, roomJoinMaxNum = ar.joinMax, parallelInfos = new object[0] } : null);
                return new { eventId = ticket?.eventId ?? 0, roomJoinInfos = infos.Where(i => i != null).ToArray() };
            }
        }

        /// <summary>Links the ticket of ticket_code to the caller: it shows in ticket/bought_list from then on.</summary>
        [WebApi("ticket/code/link")]
        static object TicketCodeLink(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                if (!TicketCodes.TryGetValue(req["ticket_code"] ?? "", out var code)) throw new WebApiError(ErrorTicketCodeUnknown, "no such ticket code");
                if (code.linkedBy != null) throw new WebApiError(ErrorTicketCodeUsed, "the ticket code is already linked");
                code.linkedBy = a.characterUuid;
                var t = code.ticket;
                Tickets.Add(new Ticket { owner = a.characterUuid, name = t.name, kind = t.kind, eventId = t.eventId, startDate = t.startDate, endDate = t.endDate, areas = t.areas });
                var room = Rooms.FirstOrDefault(r => r.roomUuid == code.loginRoomUuid);
                return new { eventTicketInfo = TicketInfo(t), loginRoomId = room?.roomId.ToString() ?? "", loginRoomUuid = room?.roomUuid ?? "" };
            }
        }

        /// <summary>
        /// Rooms whose name holds the keyword (any case), open (public_start 1: started, 2: not yet) and of the public grade
        /// asked for; limit rooms from offset, roomCount counting every match.
        /// </summary>
        [WebApi("room/search/event_rooms")]
        static object RoomSearchEvent(WebApiRequest req)
        {
            Auth(req);
            string now = DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(9)).ToString("yyyy-MM-dd HH:mm:ss");
            lock (netGate)
            {
                var found = Rooms.Where(r => r.roomName.IndexOf(req["keyword"] ?? "", StringComparison.OrdinalIgnoreCase) >= 0
                    && (req["public_start"] == "1" ? string.CompareOrdinal(r.publicStarted, now) <= 0 : req["public_start"] != "2" || string.CompareOrdinal(r.publicStarted, now) > 0)
                    && (string.IsNullOrEmpty(req["public_grade"]) || r.publicGrade.ToString() == req["public_grade"])).ToList();
                int offset = int.TryParse(req["offset"], out var o) ? o : 0, limit = int.TryParse(req["limit"], out var l) ? l : 100;
                return new { roomCount = found.Count, roomList = found.Skip(offset).Take(limit).Select(RoomInfo).ToArray() };
            }
        }

        /// <summary>The worlds the caller has uploaded (world binaries sent by binary/upload), by the binary id binary/upload answers.</summary>
        static IEnumerable<World> Uploads(Account a) => Binaries.Values.Where(b => b.characterId == a.characterId && b.category == 0 && b.file != null)
            .Select(b => new World { binaryId = int.Parse(b.code.Substring(4)), binaryCode = b.code, binaryName = b.name }).ToList();

        /// <summary>The worlds a room may be created in: the caller's uploads (public grade 0, as binary/upload answers) and the public worlds the server lists (Worlds).</summary>
        [WebApi("my/world_list")]
        static object MyWorldList(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
                return new
                {
                    uploadFiles = Uploads(a).Select(w => new { binaryId = w.binaryId.ToString(), w.binaryCode, w.binaryName, publicGrade = 0 }).ToArray(),
                    publicWorlds = Worlds.Select(w => new { binaryId = w.binaryId.ToString(), w.binaryCode, w.binaryName, publicGrade = 30 }).ToArray(),
                };
        }
    }
}
