// Stands in for the game web API's account endpoints beyond WebApiNet's: the terms of service texts the terms popup
// reads from its content host (txt/terms-of-serviceview-LANG.json); the sign-up with a mail address (account/create_link, its
// validation mail sent again by account/create_link_retry); the sign-in services' link (social/url/get, social/get,
// social/create_link: a plain sign-in service, nobody signed in unless a caller signs a user in, SignInAtTheService) and login_social; the saved login (login_account_token); a
// logged-in account's mail link (account/mail_link, account/mail_link_retry); event links: the event of a link's code
// (direct_link/allow), the login of the web token the ticket site gave its user (login_web_token) and the event's free guest
// ticket (ticket/guest: its room as its area); the avatar an account last entered with (my/last_avatar/update: an event's avatar). State lives in memory for the run.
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

        /// <summary>Error codes the client handles: an address another account uses, mail and password not matching, an address not validated yet, a badly formed address.</summary>
        public const int ErrorMailUsed = -15013, ErrorMailPassword = -32003, ErrorMailNotValidated = -32006, ErrorMailMalformed = -15004;

        /// <summary>A badly formed address gets the client's validation error.</summary>
        static void RefuseBadlyFormed(string mail)
        {
            if (!System.Net.Mail.MailAddress.TryCreate(mail, out var m) || m.Address != mail) throw new WebApiError(ErrorMailMalformed, "the mail address is badly formed");
        }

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
                RefuseBadlyFormed(req["account_name"]);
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

        /// <summary>Sign-ins started (social/url/get), by state: the sign-in service's type and the id of the user signed in there (null: nobody).</summary>
        static readonly Dictionary<string, (string type, string id)> socialSignIns = new Dictionary<string, (string, string)>();
        /// <summary>"TYPE/ID" of a sign-in service's user -> the account it is linked to.</summary>
        public static readonly Dictionary<string, Account> SocialLinks = new Dictionary<string, Account>();

        [WebApi("social/url/get/*")]
        static object SocialUrlGet(WebApiRequest req)
        {
            string type = req.Api.Split('/').Last(), state = Guid.NewGuid().ToString("N");
            lock (netGate) socialSignIns[state] = (type, null);
            return new { url = "https://signin.example/" + type + "?state=" + state, state, hash = state };
        }

        /// <summary>The user of that id signs in at the service's page of that URL (social/url/get's), as a user would in the browser.</summary>
        public static void SignInAtTheService(string url, string userId)
        {
            string state = url.Substring(url.IndexOf("state=") + 6);
            lock (netGate) socialSignIns[state] = (socialSignIns[state].type, userId);
        }

        static (string type, string id) SocialSignIn(WebApiRequest req)
        {
            if (!socialSignIns.TryGetValue(req["state"] ?? "", out var s) || req["hash"] != req["state"]) throw new WebApiError(ErrorAuth, "no such sign-in");
            if (s.id == null) throw new WebApiError(ErrorAuth, "nobody has signed in at the service");
            return s;
        }

        /// <summary>The signed-in user of the sign-in service and whether an account is linked to it.</summary>
        [WebApi("social/get/*")]
        static object SocialGet(WebApiRequest req)
        {
            lock (netGate)
            {
                var s = SocialSignIn(req);
                return new { s.type, s.id, isLinked = SocialLinks.ContainsKey(s.type + "/" + s.id) };
            }
        }

        /// <summary>Links the signed-in user to this device's account (a new one if the device has none).</summary>
        [WebApi("social/create_link/*")]
        static object SocialCreateLink(WebApiRequest req)
        {
            lock (netGate)
            {
                var s = SocialSignIn(req);
                var a = Accounts.FirstOrDefault(o => o.deviceUuid != null && o.deviceUuid == req["device_uuid"]);
                if (a == null)
                {
                    a = NewAccount();
                    (a.deviceUuid, a.devicePassword) = (req["device_uuid"], req["device_password"]);
                }
                SocialLinks[s.type + "/" + s.id] = a;
                return new { status = 1 };
            }
        }

        /// <summary>The login of the account linked to the sign-in service's user; an unlinked one gets the error the client handles (-32007).</summary>
        [WebApi("login_social")]
        static object LoginSocial(WebApiRequest req)
        {
            lock (netGate)
            {
                if (!SocialLinks.TryGetValue(req["social_type"] + "/" + req["social_id"], out var a)) throw new WebApiError(-32007, "no account is linked");
                return LoginData(a);
            }
        }

        /// <summary>The saved login: the account of the saved character and account token; an unknown pair is refused.</summary>
        [WebApi("login_account_token")]
        static object LoginAccountToken(WebApiRequest req)
        {
            lock (netGate)
            {
                var a = Accounts.FirstOrDefault(o => o.characterUuid == req["character_uuid"] && o.accountToken == req["account_token"]);
                if (a == null) throw new WebApiError(ErrorAuth, "login refused");
                return LoginData(a);
            }
        }

        /// <summary>Links the address to the logged-in account, not validated until account/validate; one another account uses is refused (-32004).</summary>
        [WebApi("account/mail_link")]
        static object AccountMailLink(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                RefuseBadlyFormed(req["mail"]);
                if (Accounts.Any(o => o != a && o.mail == req["mail"])) throw new WebApiError(-32004, "another account has linked this mail address");
                (a.mail, a.password, a.mailValidated) = (req["mail"], req["password"], false);
                return new { };
            }
        }

        /// <summary>The validation mail of the logged-in account's link again (its address and password).</summary>
        [WebApi("account/mail_link_retry")]
        static object AccountMailLinkRetry(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
                if (ByMail(req["mail"], req["password"]) != a) throw new WebApiError(ErrorMailPassword, "mail address and password do not match");
            return new { };
        }

        /// <summary>An event a link names by its code: its room, whether guests may join, its ticket page.</summary>
        public class EventLink
        {
            public string code, roomUuid, ticketURL = "", avatarBinaryCode = "", eventStart = "", eventEnd = "";
            public int eventId;
            public bool isJoinGuest = true, isFree = true;
        }

        public static readonly List<EventLink> Events = new List<EventLink>();
        /// <summary>Web tokens the ticket site gave its logged-in users: token -> the account and when the token expires.</summary>
        public static readonly Dictionary<string, (Account account, DateTime expires)> WebTokens = new Dictionary<string, (Account, DateTime)>();

        /// <summary>The event of the link's code (an unknown code: the client's invalid link error, -36004).</summary>
        [WebApi("direct_link/allow")]
        static object DirectLinkAllow(WebApiRequest req)
        {
            lock (netGate)
            {
                var e = Events.FirstOrDefault(o => o.code == req["event_code"]);
                var room = e == null ? null : Rooms.FirstOrDefault(r => r.roomUuid == e.roomUuid);
                if (room == null) throw new WebApiError(-36004, "no such event link");
                return new
                {
                    e.eventId, roomId = (int)room.roomId, e.roomUuid, e.eventStart, e.eventEnd, e.avatarBinaryCode, e.isFree, e.isJoinGuest, e.ticketURL,
                    avatarId = 0, isProfileExchange = false, isUseAllAbility = false,
                };
            }
        }

        /// <summary>The free guest ticket of the event of event_code: the event's room its one area (an unknown code: the invalid link error).</summary>
        [WebApi("ticket/guest")]
        static object TicketGuest(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                var e = Events.FirstOrDefault(o => o.code == req["event_code"]);
                var room = e == null ? null : Rooms.FirstOrDefault(r => r.roomUuid == e.roomUuid);
                if (room == null) throw new WebApiError(-36004, "no such event link");
                var ticket = new Ticket { eventId = e.eventId, name = room.roomName, startDate = e.eventStart, endDate = e.eventEnd };
                ticket.areas.Add(new Area { roomUuid = room.roomUuid, name = room.roomName });
                return new { eventTicketInfo = TicketInfo(ticket) };
            }
        }

        /// <summary>Character uuid -> the avatar (binary code, slot) it last entered with.</summary>
        public static readonly Dictionary<string, (string code, string slot)> LastAvatars = new Dictionary<string, (string, string)>();

        [WebApi("my/last_avatar/update")]
        static object LastAvatarUpdate(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate) LastAvatars[a.characterUuid] = (req["binary_avatar_code"], req["slot_no"]);
            return new { };
        }

        /// <summary>The login of the web token's account; an unknown or expired token gets the client's expired token error (-10000).</summary>
        [WebApi("login_web_token")]
        static object LoginWebToken(WebApiRequest req)
        {
            lock (netGate)
            {
                if (!WebTokens.TryGetValue(req["web_token"] ?? "", out var t) || t.expires < DateTime.UtcNow || !Accounts.Contains(t.account))
                    throw new WebApiError(-10000, "the web token has expired");
                t.account.deviceUuid = req["device_uuid"];
                t.account.devicePassword = req["device_password"];
                return LoginData(t.account);
            }
        }
    }
}
