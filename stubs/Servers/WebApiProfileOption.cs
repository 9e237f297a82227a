// Stands in for the game web API's parts the title, account, login, profile and option screens reach beyond
// WebApiNet.cs: the maintenance notice every answer carries in __bas, account deletion, profiles (detail and
// edit; my/profile answers the edited texts), option saving.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Set (start, end) while the service is under maintenance: every answer's __bas says so, with the dates.</summary>
        public static Tuple<DateTime, DateTime> MaintenanceTime;

        static Dictionary<string, object> Maintenance(Dictionary<string, object> bas)
        {
            var m = MaintenanceTime;
            bas["isMaintenance"] = m == null ? 0 : 1;
            if (m != null)
            {
                bas["maintenanceStartDate"] = m.Item1.ToString("yyyy-MM-dd HH:mm:ss");
                bas["maintenanceEndDate"] = m.Item2.ToString("yyyy-MM-dd HH:mm:ss");
                bas["maintenanceStartTime"] = new DateTimeOffset(m.Item1).ToUnixTimeSeconds();
                bas["maintenanceEndTime"] = new DateTimeOffset(m.Item2).ToUnixTimeSeconds();
            }
            return bas;
        }
    
        /// <summary>Deletes the caller's account when the password is its own (mail password, or the device's for a device account).</summary>
        [WebApi("account/delete")]
        static object AccountDelete(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                if (req["account_password"] != (a.password ?? a.devicePassword)) return new { result = "NG" };
                Accounts.Remove(a);
                return new { result = "OK" };
            }
        }
    
        /// <summary>Profile and comment texts by character uuid (the name is the account's own).</summary>
        static readonly Dictionary<string, (string profile, string comment)> profiles = new Dictionary<string, (string, string)>();

        static (string profile, string comment) ProfileOf(Account a)
        {
            lock (netGate) return profiles.TryGetValue(a.characterUuid, out var p) ? p : ("", "");
        }

        [WebApi("profile/detail")]
        static object ProfileDetail(WebApiRequest req)
        {
            var viewer = Auth(req).characterUuid;
            Account t;
            lock (netGate) t = Accounts.FirstOrDefault(o => o.characterUuid == req["target_character_uuid"]);
            if (t == null) throw new WebApiError(ErrorAuth, "no such user");
            var (profile, comment) = ProfileOf(t);
            // The target's friend_public_status as option/save stored it (public, 1, until saved).
            int friendPublicStatus = 1;
            lock (netGate)
                if (SavedOptions.TryGetValue(t.characterUuid, out var saved) && saved.TryGetValue("friend_public_status", out var fps)) friendPublicStatus = int.Parse(fps);
            return new
            {
                // The friend status, block and mute as the caller has them (WebApiProfile.cs).
                character = new { t.characterUuid, t.characterId, t.name, profile, comment, gender = 0, avatarBinaryCode = "", friendStatus = FriendStatusOf(viewer, t.characterUuid), friendPublicStatus,
                    isBlocked = Blocks.Contains((viewer, t.characterUuid)), isMuted = Mutes.Contains((viewer, t.characterUuid)) },
                friendCount = Friends.Count(f => f.from == t.characterUuid), friendPendingCount = FriendRequests.Count(f => f.to == t.characterUuid), circlePendingCount = 0, postExist = false,
                // The room the target is in (the world server's joined users).
                room = Rooms.FirstOrDefault(r => WorldServer.Joined(r.roomId).Contains((ulong)t.characterId)) is Room at ? RoomInfo(at) : null,
                // The registration the target saved (WebApiProfile.cs).
                firstName = BusinessInfoOf(t.characterUuid, "first_name"), lastName = BusinessInfoOf(t.characterUuid, "last_name"), email = BusinessInfoOf(t.characterUuid, "mail"),
                company = BusinessInfoOf(t.characterUuid, "company"), department = BusinessInfoOf(t.characterUuid, "department"), position = BusinessInfoOf(t.characterUuid, "position"),
            };
        }

        [WebApi("profile/edit")]
        static object ProfileEdit(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                a.name = req["changed_name"];
                profiles[a.characterUuid] = (req["changed_profile"] ?? "", req["changed_comment"] ?? "");
            }
            return new { };
        }

        /// <summary>Options saved by option/save, by character uuid: form field -> value.</summary>
        public static readonly Dictionary<string, Dictionary<string, string>> SavedOptions = new Dictionary<string, Dictionary<string, string>>();

        [WebApi("option/save")]
        static object OptionSave(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
                SavedOptions[a.characterUuid] = req.Form.Where(f => f.Key.StartsWith("online_") || f.Key.StartsWith("friend_") || f.Key.StartsWith("receive_")).ToDictionary(f => f.Key, f => f.Value);
            return new { };
        }
    }
}
