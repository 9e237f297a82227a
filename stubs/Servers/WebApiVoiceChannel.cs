// Stands in for the game web API's endpoints of issue 28's screens: the network test's mail inquiry
// (benchmark/send/inquiry, kept as received) and its server list as a test build's server type (Test01) asks it;
// the virtual human's speech recognition (virtual_human/speech_to_text: an outside service, so a plain stand-in
// answering the text a caller sets).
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
    }
}
