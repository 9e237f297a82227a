// Stands in for the game web API's endpoints the 004 list screens call beyond WebApiNet's (the word lists are
// WebApiStart's): the event tickets an account holds (ticket/bought_list), the network test's result report
// (benchmark/send/result), the search of world rooms by a word of their name (room/search/world_rooms); and, for the
// content host the network test reads its server list from, that list (NetworkTest/serverData_Dev.csv, Dev being the
// URL type start/ sets): the world server stand-in, and the servers a caller adds. State lives in memory for the run.
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>An event ticket an account holds. kind: 0 official, 1 organization, 2 exam, 3 bought.</summary>
        public partial class Ticket
        {
            public string owner, name, startDate = "", endDate = "", thumbnailBinaryCode = "";
            public int kind, eventId, periodSetting = 2, eventStatus = 3;
        }

        public static readonly List<Ticket> Tickets = new List<Ticket>();

        [WebApi("ticket/bought_list")]
        static object TicketBoughtList(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                object[] Of(int kind) => Tickets.Where(t => t.owner == a.characterUuid && t.kind == kind)
                    .Select(TicketInfo).ToArray();
                return new { eventTicketOfficialInfos = Of(0), eventTicketOrganizationInfos = Of(1), eventTicketExamInfos = Of(2), eventTicketBoughtInfos = Of(3) };
            }
        }

        /// <summary>Rooms whose name holds the keyword (any case), limit rooms from offset; roomCount counts every match.</summary>
        [WebApi("room/search/world_rooms")]
        static object RoomSearchWorld(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                var found = Rooms.Where(r => r.roomName.IndexOf(req["keyword"] ?? "", System.StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                int offset = int.TryParse(req["offset"], out var o) ? o : 0, limit = int.TryParse(req["limit"], out var l) ? l : 100;
                return new { roomCount = found.Count, roomList = found.Skip(offset).Take(limit).Select(RoomInfo).ToArray() };
            }
        }

        /// <summary>A server the network test's list names beside the world server stand-in; type is the test's server type (5: app real-time).</summary>
        public class NetworkTestServer
        {
            public string name, address = "127.0.0.1", protocol = "MRS_CONNECTION_TYPE_TCP";
            public int port, type;
        }

        public static readonly List<NetworkTestServer> NetworkTestServers = new List<NetworkTestServer>();

        /// <summary>
        /// The network test's server list as its controllers read it: a header row, then per server id, name, domain,
        /// IP, ports (split by '/'), protocol and type, in type order.
        /// </summary>
        [WebApi("NetworkTest/serverData_Dev.csv")]
        static object NetworkTestServerList(WebApiRequest req)
        {
            var rows = new List<NetworkTestServer> { new NetworkTestServer { name = "World", port = WorldServer.Port, type = 5 } };
            lock (netGate) rows.AddRange(NetworkTestServers);
            var csv = "id,name,domain,ip,port,protocol,type\n" + string.Concat(rows.OrderBy(r => r.type).Select((r, i) => $"{i + 1},{r.name},,{r.address},{r.port},{r.protocol},{r.type}\n"));
            return System.Text.Encoding.UTF8.GetBytes(csv);
        }

        /// <summary>Network test reports as sent (JSON text), oldest first.</summary>
        public static readonly List<string> BenchmarkResults = new List<string>();

        [WebApi("benchmark/send/result")]
        static object BenchmarkSendResult(WebApiRequest req)
        {
            lock (netGate) BenchmarkResults.Add(req["meta_data"] ?? "");
            return new { };
        }
    }
}
