// Stands in for the game web API's endpoints for the network test's mail inquiry
// (benchmark/send/inquiry, kept as received) and its server list as a test build's server type (Test01) asks it;
// the virtual human's speech recognition (virtual_human/speech_to_text: an outside service, so a plain stand-in
// answering the text a caller sets); the voice channels a room's players join (voice/channel/join, voice/channel/leave:
// members kept per room and channel; the voice itself goes through the voice server stand-in).
// State lives in memory for the run.
using System.Collections.Generic;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Network test inquiries as received (reply address, the test's log as JSON text), oldest first.</summary>
        public static readonly List<(string mail, string metaData)> Inquiries = new List<(string, string)>();

        [WebApi("benchmark/send/inquiry")]
        static object BenchmarkSendInquiry(WebApiRequest req)
        {
            lock (netGate) Inquiries.Add((req["mail"], req["meta_data"]));
            return new { };
        }

        /// <summary>The same server list for a test build (server type Test01), which runs the title's automatic test.</summary>
        [WebApi("NetworkTest/serverData_Test01.csv")]
        static object NetworkTestServerListTest01(WebApiRequest req) => NetworkTestServerList(req);
    

        /// <summary>What the speech recognition hears in any recording sent (speech recognition is an outside service).</summary>
        public static string SpeechText = "";

        [WebApi("virtual_human/speech_to_text")]
        static object SpeechToText(WebApiRequest req) => new { textMessage = SpeechText };
    

        /// <summary>A voice channel of a room: its type (0 normal, 1 private), most members and members' character uuids in join order.</summary>
        public class VoiceChannel
        {
            public int type, joinMax;
            public readonly List<string> members = new List<string>();
        }

        /// <summary>Voice channels by room id and channel id.</summary>
        public static readonly Dictionary<(int room, string channel), VoiceChannel> VoiceChannels = new Dictionary<(int, string), VoiceChannel>();

        /// <summary>
        /// Joins the caller to the channel. join_mode 0 (Force) makes the channel if it is not there; 1 (Check) refuses a gone
        /// channel (status 1) or a full one (status 2). status 0: joined.
        /// </summary>
        [WebApi("voice/channel/join")]
        static object VoiceChannelJoin(WebApiRequest req)
        {
            var a = Auth(req);
            var key = (int.Parse(req["room_id"] ?? "0"), req["channel_id"] ?? "");
            lock (netGate)
            {
                if (!VoiceChannels.TryGetValue(key, out var channel))
                {
                    if (req["join_mode"] == "1") return new { status = 1, joinCount = 0, joinMax = 0 };
                    VoiceChannels[key] = channel = new VoiceChannel { type = int.Parse(req["channel_type"] ?? "0"), joinMax = int.Parse(req["join_max"] ?? "0") };
                }
                if (!channel.members.Contains(a.characterUuid))
                {
                    if (req["join_mode"] == "1" && channel.members.Count >= channel.joinMax) return new { status = 2, joinCount = channel.members.Count, channel.joinMax };
                    channel.members.Add(a.characterUuid);
                }
                return new { status = 0, joinCount = channel.members.Count, channel.joinMax };
            }
        }

        /// <summary>Drops the caller from the channel; a channel left empty goes away.</summary>
        [WebApi("voice/channel/leave")]
        static object VoiceChannelLeave(WebApiRequest req)
        {
            var a = Auth(req);
            var key = (int.Parse(req["room_id"] ?? "0"), req["channel_id"] ?? "");
            lock (netGate)
            {
                if (VoiceChannels.TryGetValue(key, out var channel) && channel.members.Remove(a.characterUuid) && channel.members.Count == 0) VoiceChannels.Remove(key);
                return new { status = 0 };
            }
        }
    }
}
