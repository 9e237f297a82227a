// Stands in for the web API's word lists that the client's WordChecker asks for at the start (csv/ng_words,
// csv/white_words): the lists as comma-separated text, as WordChecker splits them.
using System.Collections.Generic;
using System.Text;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Words the client masks, and words it lets through even when they hold a masked word; empty unless set.</summary>
        public static readonly List<string> NgWords = new List<string>(), WhiteWords = new List<string>();

        [WebApi("csv/ng_words")]
        static object NgWordList(WebApiRequest req)
        {
            return Encoding.UTF8.GetBytes(string.Join(",", NgWords));
        }

        [WebApi("csv/white_words")]
        static object WhiteWordList(WebApiRequest req)
        {
            return Encoding.UTF8.GetBytes(string.Join(",", WhiteWords));
        }
    }
}
