// Stands in for the game web API's mission calls of an event's room: a player's point on a mission key (and sub key)
// updated as its save data's element type tells (mission/update: added, subtracted, kept first, kept higher or
// counted, within the limits sent), a ranking made over mission keys (mission/ranking/create: each player's points
// on the keys summed, kept in Rankings for mission/ranking/get and mission/ranking/list, told to the room by world
// message 7) and the action logs of gimmicks (action_log/send, kept as received). State lives in memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>The mission keys each ranking ("event_id/room_id/ranking_key") sums.</summary>
        static readonly Dictionary<string, string[]> RankingKeys = new Dictionary<string, string[]>();

        /// <summary>Action logs as received: event id, room uuid, action, its date.</summary>
        public static readonly List<(int eventId, string roomUuid, string action, string date)> ActionLogs = new List<(int, string, string, string)>();

        [WebApi("mission/update")]
        static object MissionUpdate(WebApiRequest req)
        {
            var a = Auth(req);
            int I(string n) => int.Parse(req[n] ?? "0");
            int eventId = I("event_id"), roomId = I("room_id"), type = I("type"), point = I("point"), max = I("point_limit"), min = I("point_min_limit"), limit = I("update_limit");
            lock (netGate)
            {
                var m = Missions.FirstOrDefault(o => o.characterUuid == a.characterUuid && o.eventId == eventId && o.roomId == roomId && o.key == req["key"] && o.subKey == (req["sub_key"] ?? ""));
                if (m == null) Missions.Add(m = new Mission { characterUuid = a.characterUuid, eventId = eventId, roomId = roomId, key = req["key"], subKey = req["sub_key"] ?? "" });
                if (limit <= 0 || m.count < limit)
                {
                    // IW_SaveDataElementType: 1 Add, 2 Replace (first one kept), 3 OverrideHigher, 4 Sub, 5 Count.
                    int p = type switch { 1 => m.point + point, 2 => m.count == 0 ? point : m.point, 3 => Math.Max(m.point, point), 4 => m.point - point, _ => m.point };
                    if (max > 0) p = Math.Min(p, max);
                    m.point = Math.Max(p, min);
                    m.count++;
                    string prefix = eventId + "/" + roomId + "/";
                    foreach (var r in RankingKeys.Where(r => r.Key.StartsWith(prefix) && r.Value.Contains(m.key)).ToList()) SumRanking(r.Key, r.Value);
                }
                return new { result = "OK", info = new { m.key, m.subKey, m.point, m.count } };
            }
        }

        /// <summary>Each player's points on the keys summed into the ranking's entries (under netGate).</summary>
        static RankingEntry[] SumRanking(string id, string[] keys)
        {
            var parts = id.Split('/');
            var entries = Missions.Where(m => m.eventId.ToString() == parts[0] && m.roomId.ToString() == parts[1] && keys.Contains(m.key)).GroupBy(m => m.characterUuid)
                .Select(g => new RankingEntry { CharacterUuid = g.Key, Name = Accounts.FirstOrDefault(o => o.characterUuid == g.Key)?.name ?? "", Point = g.Sum(m => m.point) }).ToArray();
            return Rankings[id] = entries;
        }

        [WebApi("mission/ranking/create")]
        static object MissionRankingCreate(WebApiRequest req)
        {
            Auth(req);
            string key = req["ranking_key"], id = req["event_id"] + "/" + req["room_id"] + "/" + key;
            object ranking;
            lock (netGate)
            {
                var entries = SumRanking(id, RankingKeys[id] = (req["keys"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries));
                ranking = new { key, list = entries.OrderByDescending(e => e.Point).Select(e => new { name = e.Name, point = e.Point, rank = 1 + entries.Count(o => o.Point > e.Point) }).ToArray() };
            }
            WorldServer.PushWorldMessage(ulong.Parse(req["room_id"]), 7, JsonSerializer.Serialize(ranking));
            return new { ranking };
        }

        [WebApi("action_log/send")]
        static object ActionLogSend(WebApiRequest req)
        {
            Auth(req);
            lock (netGate) ActionLogs.Add((int.Parse(req["event_id"] ?? "0"), req["room_uuid"], req["action"], req["action_date"]));
            return new { };
        }
    }
}
