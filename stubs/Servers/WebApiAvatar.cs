// Stands in for the game web API's default avatar endpoints the 004 client calls: default_avatar/save keeps an
// account's avatar slots, default_avatar/load answers the caller's slots and default_avatar/detail the avatar of each
// character asked for (none yet: no slot, no entry). State lives in memory for the run.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Character uuid -> its saved slots (slot number -> the avatar's fields, as load answers them).</summary>
        public static readonly Dictionary<string, SortedDictionary<int, Dictionary<string, JsonElement>>> DefaultAvatars = new Dictionary<string, SortedDictionary<int, Dictionary<string, JsonElement>>>();

        /// <summary>slot_info: [{"slotNo":N,"defaultAvatar":{...}}]; a part saved under dataAvatarPartsX is answered as mstAvatarPartsX.</summary>
        [WebApi("default_avatar/save")]
        static object DefaultAvatarSave(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                if (!DefaultAvatars.TryGetValue(a.characterUuid, out var slots)) DefaultAvatars[a.characterUuid] = slots = new SortedDictionary<int, Dictionary<string, JsonElement>>();
                foreach (var slot in JsonDocument.Parse(req["slot_info"]).RootElement.Clone().EnumerateArray())
                {
                    var saved = slot.GetProperty("defaultAvatar").EnumerateObject().ToList();
                    var avatar = saved.Where(p => !p.Name.StartsWith("dataAvatarParts")).ToDictionary(p => p.Name, p => p.Value);
                    foreach (var p in saved.Where(p => p.Name.StartsWith("dataAvatarParts"))) avatar["mstAvatarParts" + p.Name.Substring(15)] = p.Value;
                    slots[slot.GetProperty("slotNo").GetInt32()] = avatar;
                }
                return new { };
            }
        }

        [WebApi("default_avatar/load")]
        static object DefaultAvatarLoad(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var slots = DefaultAvatars.TryGetValue(a.characterUuid, out var s) ? s : new SortedDictionary<int, Dictionary<string, JsonElement>>();
                return new { slotInfo = slots.Select(p => new { slotNo = p.Key, defaultAvatar = p.Value }).ToArray() };
            }
        }

        /// <summary>target_character_uuids: uuids joined by commas; each with a saved avatar answers its first slot's.</summary>
        [WebApi("default_avatar/detail")]
        static object DefaultAvatarDetail(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                return new
                {
                    detailList = (req["target_character_uuids"] ?? "").Split(',').Where(u => DefaultAvatars.TryGetValue(u, out var s) && s.Count > 0)
                        .Select(u => new { characterUuid = u, defaultAvatar = DefaultAvatars[u].First().Value }).ToArray(),
                };
            }
        }
    }
}
