// Stands in for the game web API's name card trade of an event whose ticket allows it (isProfileExchange):
// profile/exchange keeps each trade, profile/exchange/detail answers a character's card, made of the registration
// fields it saved (profile/business_info/edit, WebApiProfile.cs). State lives in memory for the run.
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        public partial class Ticket
        {
            /// <summary>Whether the event's holders may trade name cards.</summary>
            public bool isProfileExchange;
        }

        /// <summary>Name card trades, as (event id, the caller, the target character uuid).</summary>
        public static readonly List<(int eventId, string by, string target)> NameCardTrades = new List<(int, string, string)>();

        /// <summary>The client's NOT_EXIST_NAMECARD: the character saved no registration.</summary>
        public const int ErrorNoNameCard = -20013;

        [WebApi("profile/exchange")]
        static object ProfileExchange(WebApiRequest req)
        {
            var a = Auth(req);
            int.TryParse(req["event_id"], out int eventId);
            lock (netGate) NameCardTrades.Add((eventId, a.characterUuid, req["target_character_uuid"] ?? ""));
            return new { };
        }

        [WebApi("profile/exchange/detail")]
        static object ProfileExchangeDetail(WebApiRequest req)
        {
            Auth(req);
            Dictionary<string, string> b;
            lock (netGate)
                if (!BusinessInfos.TryGetValue(req["character_uuid"] ?? "", out b)) throw new WebApiError(ErrorNoNameCard, "no name card");
            string F(string k) => b.TryGetValue(k, out var v) ? v : "";
            var lines = new[] { (F("last_name") + " " + F("first_name")).Trim(), F("company"), F("department"), F("position"), F("mail") };
            return new { exchangeInfo = string.Join("\n", lines.Where(l => l != "")) };
        }
    }
}
