// Stands in for the game web API's endpoints the 004 emote page calls: the emotes an account holds and its
// three shortcut slots (emote/list). State lives in memory for the run.
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>An emote an account holds.</summary>
        public class HeldEmote
        {
            public string owner;
            public int emoteId;
            public bool isUsable = true;
        }

        public static readonly List<HeldEmote> Emotes = new List<HeldEmote>();

        /// <summary>Character uuid -> the emote ids in its three shortcut slots (0: empty).</summary>
        public static readonly Dictionary<string, int[]> EmoteShortcuts = new Dictionary<string, int[]>();

        [WebApi("emote/list")]
        static object EmoteList(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var s = EmoteShortcuts.TryGetValue(a.characterUuid, out var ids) ? ids : new int[3];
                return new
                {
                    userEmoteList = Emotes.Where(e => e.owner == a.characterUuid).Select(e => new { e.emoteId, e.isUsable }).ToArray(),
                    shortcut = new { shortcut1Id = s[0], shortcut2Id = s[1], shortcut3Id = s[2] },
                };
            }
        }
    }
}
