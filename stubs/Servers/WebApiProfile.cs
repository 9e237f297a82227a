// Stands in for the game web API's social endpoints that another player's profile reaches: friend requests, accepts,
// removals and lists, blocks, mutes and kick reports; profile/detail (WebApiProfileOption.cs) answers each side's friend status,
// block and mute from this state; the room owner's staff (room answers carry the creator as owner and its staff, WebApiNet.cs); room invitations; the registration fields the user saves.
// State lives in memory for the run.
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Friend requests not yet accepted, as (from, to) character uuids; friends, both ways.</summary>
        public static readonly HashSet<(string from, string to)> FriendRequests = new HashSet<(string, string)>(), Friends = new HashSet<(string, string)>();
        /// <summary>Blocks and mutes, as (by, target) character uuids.</summary>
        public static readonly HashSet<(string by, string target)> Blocks = new HashSet<(string, string)>(), Mutes = new HashSet<(string, string)>();
        /// <summary>Reports and kicks as received (their form fields).</summary>
        public static readonly List<Dictionary<string, string>> KickReports = new List<Dictionary<string, string>>();

        /// <summary>The target's friend status as the viewer sees it: 0 friends, 1 requested by the viewer, 2 a request to the viewer, 9 none.</summary>
        static int FriendStatusOf(string viewer, string target)
        {
            lock (netGate)
                return Friends.Contains((viewer, target)) ? 0 : FriendRequests.Contains((viewer, target)) ? 1 : FriendRequests.Contains((target, viewer)) ? 2 : 9;
        }

        static object CharacterOf(string viewer, Account t)
        {
            var (profile, comment) = ProfileOf(t);
            bool blocked, muted;
            lock (netGate) (blocked, muted) = (Blocks.Contains((viewer, t.characterUuid)), Mutes.Contains((viewer, t.characterUuid)));
            return new { t.characterUuid, t.characterId, t.name, profile, comment, friendStatus = FriendStatusOf(viewer, t.characterUuid), friendPublicStatus = 1, isBlocked = blocked, isMuted = muted };
        }

        /// <summary>The viewer's list: the accounts whose status to the viewer is one of STATUSES.</summary>
        static object CharacterList(string viewer, params int[] statuses)
        {
            List<Account> all;
            lock (netGate) all = Accounts.Where(a => a.characterUuid != viewer).ToList();
            return new { characterList = all.Where(a => statuses.Contains(FriendStatusOf(viewer, a.characterUuid))).Select(a => CharacterOf(viewer, a)).ToArray() };
        }

        [WebApi("friend/request")]
        static object FriendRequest(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate) FriendRequests.Add((a.characterUuid, req["friend_character_uuid"]));
            return new { };
        }

        /// <summary>Accepts the request the friend sent the caller: both become friends.</summary>
        [WebApi("friend/accept")]
        static object FriendAccept(WebApiRequest req)
        {
            var a = Auth(req);
            string f = req["friend_character_uuid"];
            lock (netGate)
            {
                if (!FriendRequests.Remove((f, a.characterUuid))) throw new WebApiError(ErrorAuth, "no such request");
                Friends.Add((a.characterUuid, f));
                Friends.Add((f, a.characterUuid));
            }
            return new { };
        }

        /// <summary>Ends a friendship, or a request either way.</summary>
        [WebApi("friend/remove")]
        static object FriendRemove(WebApiRequest req)
        {
            var a = Auth(req);
            string f = req["friend_character_uuid"];
            lock (netGate)
            {
                Friends.Remove((a.characterUuid, f));
                Friends.Remove((f, a.characterUuid));
                FriendRequests.Remove((a.characterUuid, f));
                FriendRequests.Remove((f, a.characterUuid));
            }
            return new { };
        }

        /// <summary>The caller's friends and the requests sent to the caller.</summary>
        [WebApi("friend/list")]
        static object FriendList(WebApiRequest req) => CharacterList(Auth(req).characterUuid, 0, 2);

        [WebApi("friend/pending_list")]
        static object FriendPendingList(WebApiRequest req) => CharacterList(Auth(req).characterUuid, 2);

        /// <summary>The target's friends, as the caller sees them.</summary>
        [WebApi("friend/list/target")]
        static object FriendListTarget(WebApiRequest req)
        {
            string viewer = Auth(req).characterUuid, t = req["friend_character_uuid"];
            List<Account> all;
            lock (netGate) all = Accounts.Where(a => Friends.Contains((t, a.characterUuid))).ToList();
            return new { characterList = all.Select(a => CharacterOf(viewer, a)).ToArray() };
        }

        [WebApi("block/add")]
        static object BlockAdd(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate) Blocks.Add((a.characterUuid, req["target_character_uuid"]));
            return new { };
        }

        [WebApi("block/release")]
        static object BlockRelease(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate) Blocks.Remove((a.characterUuid, req["target_character_uuid"]));
            return new { };
        }

        [WebApi("kick_report/send")]
        static object KickReportSend(WebApiRequest req) => KickReportExec(req);

        [WebApi("kick_report/exec")]
        static object KickReportExec(WebApiRequest req)
        {
            Auth(req);
            lock (netGate) KickReports.Add(new Dictionary<string, string>(req.Form));
            return new { };
        }
    
        /// <summary>The staff a room's owner appointed, by room id: character ids.</summary>
        public static readonly Dictionary<ulong, List<int>> RoomStaff = new Dictionary<ulong, List<int>>();

        /// <summary>The casts a room's owner appointed from the host functions, by room id: character ids.</summary>
        public static readonly Dictionary<ulong, List<int>> RoomCasts = new Dictionary<ulong, List<int>>();

        /// <summary>The room's owner (its creator) and appointed staff as ownerCharacterIds; the appointed staff (grade Staff) and casts (role Cast, grade Guest, as the client records them) as staffCharacters entries.</summary>
        static (int[] ids, object[] staff) StaffOf(Room r)
        {
            lock (netGate)
            {
                List<Account> Of(Dictionary<ulong, List<int>> list) => (list.TryGetValue(r.roomId, out var l) ? l : new List<int>()).Select(id => Accounts.FirstOrDefault(a => a.characterId == id)).Where(a => a != null).ToList();
                var owner = Accounts.Where(a => a.characterUuid == r.ownerUuid).Select(a => a.characterId);
                var staff = Of(RoomStaff);
                return (owner.Concat(staff.Select(a => a.characterId)).ToArray(), staff.Select(a => (object)new { uuid = a.characterUuid, role = 0, grade = 30, a.name })
                    .Concat(Of(RoomCasts).Select(a => (object)new { uuid = a.characterUuid, role = 2, grade = 0, a.name })).ToArray());
            }
        }

        /// <summary>Appoints (ADD) or dismisses the target as staff or cast (LIST) of room room_id; only the room's owner may (-25014 otherwise).</summary>
        static object EditStaff(WebApiRequest req, Dictionary<ulong, List<int>> list, bool add)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var r = Rooms.FirstOrDefault(o => o.roomId.ToString() == req["room_id"]);
                var t = Accounts.FirstOrDefault(o => o.characterUuid == req["target_character_uuid"]);
                if (r == null || t == null || r.ownerUuid != a.characterUuid) throw new WebApiError(-25014, "not the room's owner");
                if (!list.TryGetValue(r.roomId, out var staff)) list[r.roomId] = staff = new List<int>();
                staff.Remove(t.characterId);
                if (add) staff.Add(t.characterId);
            }
            return new { };
        }

        [WebApi("room/edit/user_internal/create")]
        static object StaffCreate(WebApiRequest req) => EditStaff(req, RoomStaff, true);

        [WebApi("room/edit/user_internal/delete")]
        static object StaffDelete(WebApiRequest req) => EditStaff(req, RoomStaff, false);

        /// <summary>The host function's cast appointment and dismissal.</summary>
        [WebApi("room/edit/staff/add")]
        static object StaffAdd(WebApiRequest req) => EditStaff(req, RoomCasts, true);

        [WebApi("room/edit/staff/delete")]
        static object StaffRemove(WebApiRequest req) => EditStaff(req, RoomCasts, false);

        /// <summary>Invitations to a room, as (room uuid, from, to) character uuids, as received.</summary>
        public static readonly List<(string room, string from, string to)> RoomInvites = new List<(string, string, string)>();

        /// <summary>Invites the target to the caller's room (room_uuid); an unknown room or target is refused.</summary>
        [WebApi("room/invite")]
        static object RoomInvite(WebApiRequest req)
        {
            var a = Auth(req);
            FindRoom(req);
            lock (netGate)
            {
                if (!Accounts.Any(o => o.characterUuid == req["target_character_uuid"])) throw new WebApiError(-30000, "no such user");
                RoomInvites.Add((req["room_uuid"], a.characterUuid, req["target_character_uuid"]));
            }
            return new { };
        }

        /// <summary>Each account's registration (business card) fields as last saved, by character uuid.</summary>
        public static readonly Dictionary<string, Dictionary<string, string>> BusinessInfos = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>The caller's saved registration field NAME, or "" (profile/detail answers them).</summary>
        static string BusinessInfoOf(string uuid, string name)
        {
            lock (netGate) return BusinessInfos.TryGetValue(uuid, out var b) && b.TryGetValue(name, out var v) ? v : "";
        }

        [WebApi("profile/business_info/edit")]
        static object BusinessInfoEdit(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
                BusinessInfos[a.characterUuid] = new[] { "first_name", "last_name", "mail", "company", "department", "position" }.ToDictionary(k => k, k => req[k] ?? "");
            return new { };
        }
    }
}
