// Stands in for the game web API's account endpoints beyond WebApiNet's: the terms of service texts the terms popup
// reads from its content host (txt/terms-of-serviceview-LANG.json). State lives in memory for the run.
using System.Collections.Generic;
using System.Text.Json;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Language (jpn, eng) -> the terms of service as served: title and body ("¥n" breaks its lines).</summary>
        public static readonly Dictionary<string, (string title, string body)> Terms = new Dictionary<string, (string, string)>
        {
            ["jpn"] = ("利用規約", "第1条 本規約について¥n第2条 アカウント"),
            ["eng"] = ("Terms of Service", "Article 1 These terms¥nArticle 2 Accounts"),
        };

        /// <summary>The terms text of txt/terms-of-serviceview-LANG.json as raw JSON {title, body}.</summary>
        [WebApi("txt/*")]
        static object TermsText(WebApiRequest req)
        {
            string lang = req.Api.Replace("txt/terms-of-serviceview-", "").Replace(".json", "");
            lock (netGate)
            {
                if (!Terms.TryGetValue(lang, out var t)) throw new WebApiError(404, "no terms " + lang);
                return JsonSerializer.SerializeToUtf8Bytes(new { t.title, t.body });
            }
        }
    }
}
