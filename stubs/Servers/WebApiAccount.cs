// Stands in for the game web API's account endpoints beyond WebApiNet's: the terms of service texts the terms popup
// reads from its content host (txt/terms-of-serviceview-LANG.json); the sign-up with a mail address (account/create_link, its
// validation mail sent again by account/create_link_retry). State lives in memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>Error codes the client handles: an address another account uses, mail and password not matching, an address not validated yet.</summary>
        public const int ErrorMailUsed = -15013, ErrorMailPassword = -32003, ErrorMailNotValidated = -32006;

        static string ValidateUrl(Account a) => BaseUrl + "account/validate?account_name=" + Uri.EscapeDataString(a.mail);

        /// <summary>The account of that mail and password, else the client's mismatch error.</summary>
        static Account ByMail(string mail, string password)
        {
            var a = Accounts.FirstOrDefault(o => o.mail == mail);
            if (a == null || a.password != password) throw new WebApiError(ErrorMailPassword, "mail address and password do not match");
            return a;
        }

        /// <summary>A new account of this device with the mail address, not validated until its validation URL is opened (account/validate).</summary>
        [WebApi("account/create_link")]
        static object AccountCreateLink(WebApiRequest req)
        {
            lock (netGate)
            {
                if (Accounts.Any(o => o.mail == req["account_name"])) throw new WebApiError(ErrorMailUsed, "this mail address is already used");
                var a = NewAccount();
                (a.mail, a.password, a.deviceUuid, a.devicePassword) = (req["account_name"], req["account_password"], req["device_uuid"], req["device_password"]);
                return new { a.characterUuid, accessToken = a.accountToken, characterId = a.characterId.ToString(), accessKey = a.accessKey.ToString(), validateUrl = ValidateUrl(a) };
            }
        }

        /// <summary>The validation mail again: its URL, for an account of that mail and password.</summary>
        [WebApi("account/create_link_retry")]
        static object AccountCreateLinkRetry(WebApiRequest req)
        {
            lock (netGate) return new { validateUrl = ValidateUrl(ByMail(req["mail"], req["password"])) };
        }
    }
}
