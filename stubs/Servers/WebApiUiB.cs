// Stands in for the game web API's endpoints the 004 list screens call beyond WebApiNet's: the word lists the
// text checks load (csv/ng_words, csv/white_words). State lives in memory for the run.
using System.Collections.Generic;
using System.Text;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Words the operator refuses and words always let through; served as comma-separated text.</summary>
        public static readonly List<string> NgWords = new List<string>(), WhiteWords = new List<string>();

        [WebApi("csv/ng_words")]
        static object NgWordList(WebApiRequest req)
        {
            lock (netGate) return Encoding.UTF8.GetBytes(string.Join(",", NgWords));
        }

        [WebApi("csv/white_words")]
        static object WhiteWordList(WebApiRequest req)
        {
            lock (netGate) return Encoding.UTF8.GetBytes(string.Join(",", WhiteWords));
        }
    }
}
