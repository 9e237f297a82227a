// Stands in for the game web API's account (its token check), login, profile, option, master data, room (its users read from the
// world server stand-in), thumbnail and direct message endpoints the 004 client's networking calls. State lives in
// memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Error code of a refused login or an unknown account token (the client's ServerError.ERROR_AUTH).</summary>
        public const int ErrorAuth = -12000;
        /// <summary>Error code of an unknown room (ServerError.ERROR_TRADE_WORLD_NOT_FOUND).</summary>
        public const int ErrorNoRoom = -18000;

        public class Account
        {
            public int characterId;
            public string characterUuid, accountToken, deviceUuid, devicePassword, mail, password, name = "", avatarCode = "";
            public ulong accessKey;
            public bool mailValidated;
        }

        public partial class Room
        {
            public ulong roomId;
            public string roomUuid, roomName, binaryCode = PlainWorldCode, roomPassword, ownerUuid = "", ownerName = "";
            public int binarySize, binaryVersion = 1, nearDistance = 30, farDistance = 200;
            public bool needPassword;
        }

        class DirectMessageData
        {
            public int id, sendTimestamp, status = 1;
            public string from, to, text;
        }

        static readonly object netGate = new object();
        public static readonly List<Account> Accounts = new List<Account>();
        public static readonly List<Room> Rooms = new List<Room> { new Room { roomId = 1, roomUuid = "room_0001", roomName = "Lobby" } };
        /// <summary>Master name -> (version, .db bytes as served).</summary>
        public static readonly Dictionary<string, Tuple<int, byte[]>> Masters = new Dictionary<string, Tuple<int, byte[]>>();
        static readonly List<DirectMessageData> directMessages = new List<DirectMessageData>();
        static readonly Random random = new Random();

        /// <summary>Adds a master served at master_data/download/NAME.db and listed by check_download.</summary>
        public static void AddMaster(string name, int version, byte[] db)
        {
            lock (netGate) Masters[name] = Tuple.Create(version, db);
            Handlers["master_data/download/" + name + ".db"] = req => { Auth(req); return db; };
        }

        /// <summary>Adds an image served at thumbnail/download/CATEGORY/CODE.</summary>
        public static void AddThumbnail(int category, string code, byte[] png)
        {
            Handlers["thumbnail/download/" + category + "/" + code] = req => png;
        }

        static Account NewAccount()
        {
            var a = new Account
            {
                // The service of a build with default avatars off (as start/ builds it) gives a new account an original avatar: the plain one it holds.
                avatarCode = PlainAvatarCode,
                characterId = Accounts.Count + 1,
                characterUuid = "usr_" + Guid.NewGuid(),
                accountToken = Guid.NewGuid().ToString("N"),
                accessKey = (ulong)random.NextInt64(1, long.MaxValue),
            };
            a.name = "user" + a.characterId;
            Accounts.Add(a);
            return a;
        }

        static Account Auth(WebApiRequest req)
        {
            lock (netGate)
            {
                var a = Accounts.FirstOrDefault(o => o.characterUuid == req["character_uuid"] && o.accountToken == req["account_token"]);
                if (a == null) throw new WebApiError(ErrorAuth, "not logged in");
                return caller = a;
            }
        }

        static Room FindRoom(WebApiRequest req)
        {
            lock (netGate)
            {
                var r = Rooms.FirstOrDefault(o => o.roomUuid == req["room_uuid"] || (req["room_key"] ?? "") != "" && o.roomName == req["room_key"]);
                if (r == null) throw new WebApiError(ErrorNoRoom, "no such room");
                return r;
            }
        }

        static object RoomInfo(Room r)
        {
            return new
            {
                r.roomId, r.roomName, r.roomUuid, r.binaryCode, r.binarySize, r.binaryVersion, r.needPassword, r.nearDistance, r.farDistance,
                r.roomProfile, r.roomJoinMaxNum, r.publicGrade, r.publicStarted, r.eventId, roomPassword = r.ownerUuid == caller?.characterUuid ? r.roomPassword : null,
                isOpen = true, character = new { characterId = Accounts.FirstOrDefault(a => a.characterUuid == r.ownerUuid)?.characterId ?? 0, characterUuid = r.ownerUuid, name = r.ownerName }, subBinaryInfo = new object[0], nearCastRanges = new object[0], staffCharacters = (r.ownerUuid == "" ? new object[0] : new object[] { new { uuid = r.ownerUuid, role = 1, grade = 9999, name = r.ownerName } }).Concat(StaffOf(r).staff).ToArray(),
                parallelCharacters = new string[0], ownerCharacterIds = StaffOf(r).ids, attentionMessage = "",
            };
        }

        static object LoginData(Account a)
        {
            return new
            {
                a.characterId, a.characterUuid, a.accessKey, a.accountToken, accountMail = a.mail ?? "", accountGrade = 0,
                isMaintenanceAccount = false, nearDistance = 30, farDistance = 200, defaultAvatarSlotNo = 0, defaultRoom = RoomInfo(Rooms[0]),
                originalAvatar = new { binaryCode = a.avatarCode, binaryVersion = a.avatarCode == "" ? 0 : 1 },
            };
        }

        [WebApi("account/create")]
        static object AccountCreate(WebApiRequest req)
        {
            lock (netGate)
            {
                var a = NewAccount();
                a.deviceUuid = req["device_uuid"];
                a.devicePassword = req["device_password"];
                return new { a.characterUuid, accessToken = a.accountToken, characterId = a.characterId.ToString(), accessKey = a.accessKey.ToString() };
            }
        }

        [WebApi("login")]
        static object Login(WebApiRequest req)
        {
            lock (netGate)
            {
                var a = Accounts.FirstOrDefault(o => o.deviceUuid != null && o.deviceUuid == req["device_uuid"]);
                if (a == null || a.devicePassword != req["device_password"]) throw new WebApiError(ErrorAuth, "login refused");
                return LoginData(a);
            }
        }

        /// <summary>
        /// A login with the mail address and password of an account (sign-up: account/create_link); an address not yet validated
        /// (account/validate) is refused with the error the client handles.
        /// </summary>
        [WebApi("login_pc")]
        static object LoginPc(WebApiRequest req)
        {
            lock (netGate)
            {
                var a = ByMail(req["account_name"], req["account_password"]);
                if (!a.mailValidated) throw new WebApiError(ErrorMailNotValidated, "the mail address is not validated yet");
                a.deviceUuid = req["device_uuid"];
                a.devicePassword = req["device_password"];
                return LoginData(a);
            }
        }

        [WebApi("account/validate")]
        static object AccountValidate(WebApiRequest req)
        {
            lock (netGate)
            {
                var a = Accounts.FirstOrDefault(o => o.mail == req["account_name"]);
                if (a == null) throw new WebApiError(ErrorAuth, "unknown address");
                a.mailValidated = true;
                return new { };
            }
        }

        /// <summary>Whether the character and account token the title sends name an account (the client's saved ones; none before a login saved them).</summary>
        [WebApi("account/token_check")]
        static object AccountTokenCheck(WebApiRequest req)
        {
            lock (netGate) return new { enable = Accounts.Any(o => o.characterUuid == req["character_uuid"] && o.accountToken == req["account_token"]) };
        }

        /// <summary>The account's mail link: 0 none, 1 an address registered but not validated, 2 validated.</summary>
        [WebApi("account/mail_link_check")]
        static object AccountMailLinkCheck(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate) return new { mailStatus = a.mail == null ? 0 : a.mailValidated ? 2 : 1, mail = a.mail ?? "" };
        }

        [WebApi("my/profile")]
        static object MyProfile(WebApiRequest req)
        {
            var a = Auth(req);
            var (accountProfile, accountComment) = ProfileOf(a);
            return new { accountName = a.name, accountProfile, accountComment, defaultAvatarCode = "", faceIconVersion = "0", payPoint = 0, freePoint = 0 };
        }

        [WebApi("option/load")]
        static object OptionLoad(WebApiRequest req)
        {
            var a = Auth(req);
            // A new account's options, then what option/save stored (receive_to_all -> enableReceiveToAll, online_public_status -> onlinePublicStatus).
            var options = new Dictionary<string, object>
            {
                ["onlinePublicStatus"] = 1, ["friendPublicStatus"] = 1, ["enableReceiveToAll"] = 1, ["enableReceiveOpenRoom"] = 1, ["enableReceiveOpenTicketRoom"] = 1,
                ["enableReceiveDirectMessage"] = 0, ["enableReceiveFriendRequest"] = 0, ["enableReceiveInviteRoom"] = 0, ["enableReceiveTicketLottery"] = 1,
                ["enableReceiveInviteCircle"] = 1, ["enableReceiveCircleRequest"] = 1,
            };
            lock (netGate)
                if (SavedOptions.TryGetValue(a.characterUuid, out var saved))
                    foreach (var f in saved)
                    {
                        string name = string.Concat(f.Key.Split('_').Select(w => char.ToUpper(w[0]) + w.Substring(1)));
                        options[f.Key.StartsWith("receive_") ? "enable" + name : char.ToLower(name[0]) + name.Substring(1)] = int.Parse(f.Value);
                    }
            return options;
        }

        [WebApi("check_download")]
        static object CheckDownload(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
                return new
                {
                    masterVersionList = Masters.Select(m => new { name = m.Key, size = m.Value.Item2.Length, modified = m.Value.Item1 }).ToArray(),
                    assetBundleVersionList = new object[0],
                };
        }

        [WebApi("room/list")]
        static object RoomList(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                var rooms = Rooms.Select(RoomInfo).ToArray();
                return new { roomList = rooms, worldRoomList = rooms };
            }
        }

        [WebApi("room/info")]
        static object RoomInfoApi(WebApiRequest req)
        {
            Auth(req);
            return new { room = RoomInfo(FindRoom(req)), invitedMember = new object[0], requests = new object[0] };
        }

        /// <summary>
        /// Lets the account into the room's world on the world server stand-in, which it names
        /// as 127.0.0.1 and its own port; the voice server stand-in, while started, as the room's
        /// spatial, loudspeaker and private voice chat server.
        /// </summary>
        [WebApi("room/allow")]
        static object RoomAllow(WebApiRequest req)
        {
            var a = Auth(req);
            var r = FindRoom(req);
            var voice = VoiceServer.Port == 0 ? null : new[] { new { host = "127.0.0.1", port = VoiceServer.Port.ToString(), wsHost = "127.0.0.1" } };
            bool allow = !r.needPassword || int.TryParse(req["room_password"], out var sent) && int.TryParse(r.roomPassword, out var kept) && sent == kept;
            if (!allow) throw new WebApiError(ErrorRoomLocked, "the room is locked");
            if (allow) WorldServer.Allow(r.roomId, (ulong)a.characterId, a.accessKey);
            return new
            {
                allowJoin = allow ? "true" : "false", host = "127.0.0.1", port = WorldServer.Port.ToString(), wsHost = "127.0.0.1",
                tipEquipmentList = new object[0], mstTipEquipmentList = new object[0], mstTipEquipmentLevelList = new object[0],
                threeDVoiceChatServerInfos = voice, loudspeakerVoiceChatServerInfos = voice, pvcVoiceChatServerInfos = voice,
            };
        }

        /// <summary>The accounts that have joined the room's world on the world server stand-in.</summary>
        [WebApi("room/user_list")]
        static object RoomUserList(WebApiRequest req)
        {
            Auth(req);
            var r = FindRoom(req);
            var joined = WorldServer.Joined(r.roomId);
            lock (netGate)
                return new
                {
                    characterList = Accounts.Where(a => joined.Contains((ulong)a.characterId)).Select(a => new
                    {
                        isOwner = a.characterUuid == r.ownerUuid, isInternalUser = false, a.characterId, a.name, gender = "0", ProfileOf(a).profile, userIcon = "",
                        a.characterUuid, avatarBinaryCode = "", isBlocked = false, isOnline = true, isOfficial = false,
                    }).ToArray(),
                };
        }

        static object DirectMessageInfo(DirectMessageData m, Account me)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return new
            {
                dataDirectMessageId = m.id, directMessageText = m.text, isMyMessage = m.from == me.characterUuid, m.status, m.sendTimestamp,
                elapsedTimestamp = (int)(now - m.sendTimestamp),
            };
        }

        static IEnumerable<DirectMessageData> Conversation(Account me, string other)
        {
            return directMessages.Where(m => m.from == me.characterUuid && m.to == other || m.to == me.characterUuid && m.from == other);
        }

        [WebApi("direct_message/send")]
        static object DirectMessageSend(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                if (!Accounts.Any(o => o.characterUuid == req["target_character_uuid"])) throw new WebApiError(ErrorAuth, "no such user");
                directMessages.Add(new DirectMessageData
                {
                    id = directMessages.Count + 1, from = a.characterUuid, to = req["target_character_uuid"], text = req["direct_message_text"],
                    sendTimestamp = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                });
            }
            return new { };
        }

        [WebApi("direct_message/list")]
        static object DirectMessageList(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
                return new { directMassageList = Conversation(a, req["target_character_uuid"]).Select(m => DirectMessageInfo(m, a)).ToArray() };
        }

        /// <summary>Marks the given messages sent to the caller as read (status 2).</summary>
        [WebApi("direct_message/read")]
        static object DirectMessageRead(WebApiRequest req)
        {
            var a = Auth(req);
            var ids = (req["direct_message_ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            lock (netGate)
                foreach (var m in Conversation(a, req["target_character_uuid"]).Where(m => m.to == a.characterUuid && ids.Contains(m.id)))
                    m.status = 2;
            return new { };
        }

        /// <summary>delete_type 1 removes the whole conversation, 2 the one message.</summary>
        [WebApi("direct_message/delete")]
        static object DirectMessageDelete(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var conv = Conversation(a, req["target_character_uuid"]).ToList();
                directMessages.RemoveAll(m => conv.Contains(m) && (req["delete_type"] == "1" || m.id.ToString() == req["direct_message_id"]));
            }
            return new { };
        }

        [WebApi("direct_message/user_list")]
        static object DirectMessageUserList(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var sessions = Accounts.Where(o => o != a && Conversation(a, o.characterUuid).Any()).Select(o => new
                {
                    sessionUser = new { o.characterUuid, o.characterId, o.name, gender = 0, ProfileOf(o).profile, avatarBinaryCode = "", friendStatus = 9 },
                    lastMessage = DirectMessageInfo(Conversation(a, o.characterUuid).Last(), a),
                });
                return new { sessionList = sessions.ToArray() };
            }
        }

        [WebApi("direct_message/user_message_log")]
        static object DirectMessageUserMessageLog(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
                return new { directMassageList = directMessages.Where(m => m.to == a.characterUuid).Select(m => DirectMessageInfo(m, a)).ToArray() };
        }
    }
}
