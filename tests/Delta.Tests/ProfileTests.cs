using System;
using System.Linq;
using Delta.Avatar;
using Delta.Network.RealTime;
using Delta.VtClient;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>Profiles of 004 (the user's own, other players') and the social actions they open, from the main scene against the web API and world server stand-ins.</summary>
    [Collection("engine")]
    public class ProfileTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();

        public ProfileTests()
        {
            EngineLoop.Reset();
            lock (log) log.Clear();
        }

        /// <summary>
        /// The test thread is the engine's main thread: the app's async void web request callbacks resume in a frame, and
        /// one that outlives its test is not waited for (xunit would wait for it for ever).
        /// </summary>
        static void OnTheMainThread() => System.Threading.SynchronizationContext.SetSynchronizationContext(EngineLoop.Context);

        public void Dispose()
        {
            IWClient.OnConnect = IWClient.OnConnectionNotFound = IWClient.OnInvalidDisconnected = null;
            IWClient.OnRecconectTry = null;
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            VoiceServer.Stop();
            WebApiServer.Accounts.RemoveAll(a => a.characterId == 90 || a.characterUuid is "usr_77" or "usr_80" or "usr_mika");
            WebApiServer.FriendRequests.Clear();
            WebApiServer.Friends.Clear();
            WebApiServer.Blocks.Clear();
            WebApiServer.KickReports.Clear();
            WebApiServer.RoomInvites.Clear();
            WebApiServer.BusinessInfos.Clear();
            WebApiServer.NameCardTrades.Clear();
            WebApiServer.RoomStaff.Clear();
            WebApiServer.RoomCasts.Clear();
            WebApiServer.Rooms.RemoveAll(r => r.roomId is 2 or 9 or 40);
            WebApiServer.Tickets.Clear();
            Delta.Ui.World.RoomManager.Reset();
            run.Dispose();
        }

        static readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
        // The exceptions logged in the profile's and the other players' code (the menus this partial main scene leaves unset log theirs).
        static ProfileTests() { Application.logMessageReceived += (m, st, t) => { if (t == LogType.Exception && System.Text.RegularExpressions.Regex.IsMatch(st, "Profile|MunObjSync|OtherPlayer|Social")) lock (log) log.Add(m + "\n" + st); }; }
        static string Errors { get { lock (log) return string.Join("\n", log.Distinct().Take(5)); } }

        [Fact]
        public void TheGameMenusProfilePageShowsTheUsersOwnProfile()
        {
            OnTheMainThread();
            EnterRoomOne();
            var me = WebApiServer.Accounts.Single(a => a.characterUuid == "usr_77");
            me.name = "Mika";
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var page = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            // It shows the account's name and uuid from profile/detail, with the user's own edit buttons and no close button.
            Assert.True(EngineLoop.RunUntil(() => page.transform.Find("BackGround/Uuid").GetComponent<Text>().text == "usr_77", 5), Errors);
            Assert.Equal("Mika", page.transform.Find("BackGround/Name").GetComponent<Text>().text);
            Assert.Equal((true, false), (page.transform.Find("BackGround/Mine/Edit").gameObject.activeInHierarchy, page.transform.Find("BackGround/Buttons/Bar/Close").gameObject.activeSelf));
            EngineLoop.RunFrames(10);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void TheUsersOwnProfileTextsAreEditedSavedAndShown()
        {
            OnTheMainThread();
            EnterRoomOne();
            // The word lists the text checks use, loaded at the start as AppStarter does.
            _ = (bool)Delta.Core.Utility.WordChecker.Instance;
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Count(r => r.Api.StartsWith("csv/")) == 2, 5));
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var page = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(EngineLoop.RunUntil(() => page.transform.Find("BackGround/Uuid").GetComponent<Text>().text == "usr_77", 5), Errors);
            // The edit button's popup, its texts written and decided: saved by the server and shown on the page.
            Press(page.transform.Find("BackGround/Mine/Edit"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupProfileTextEdit e && e.phase == PopupBase.Phase.View, 5), Errors);
            var edit = PopupManager.Instance.GetPopup().transform;
            edit.Find("Name").GetComponent<InputField>().text = "Mika";
            edit.Find("Profile").GetComponent<InputField>().text = "I sing";
            edit.Find("Comment").GetComponent<InputField>().text = "hello";
            Press(edit.Find("Decision"));
            Assert.True(EngineLoop.RunUntil(() => page.transform.Find("BackGround/Profile").GetComponent<Text>().text == "I sing", 5), Errors);
            Assert.Equal(("Mika", "hello"), (page.transform.Find("BackGround/Name").GetComponent<Text>().text, page.transform.Find("BackGround/Comment").GetComponent<Text>().text));
            Assert.Equal("Mika", WebApiServer.Accounts.Single(a => a.characterUuid == "usr_77").name);
            Assert.True(Errors == "", Errors);
        }

        /// <summary>
        /// In room 1 with another client's player Aki (usr_90) standing near, its avatar model made (as EmoteTests has it), the
        /// main menu set up; the small profile the avatar's sync puts on the model.
        /// </summary>
        static (OtherPlayer, UiColliderOtherPlayer) NearPlayer(NetTests.Peer peer)
        {
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 90, characterUuid = "usr_90", name = "Aki" });
            NetTests.CreateAvatar(Vector3.zero);
            var record = WorldPlayersTests.OtherAvatar(peer, out ushort offset);
            WorldPlayersTests.Stand(peer, record, offset, "usr_90", 2f);
            Assert.True(EngineLoop.RunUntil(() => OtherAvatarManager.Instance.GetAvatarObject("usr_90") != null));
            var other = OtherAvatarManager.Instance.OtherList.UserDic["usr_90"];
            other.AvatarObj = new GameObject("Model", typeof(Animator));
            other.CreateAvatar(other.transform, true);
            UiColliderOtherPlayer tap = null;
            Assert.True(EngineLoop.RunUntil(() => (tap = other.munObjavatarObj.GetComponentInChildren<UiColliderOtherPlayer>()) != null), Errors);
            return (other, tap);
        }

        /// <summary>
        /// Logged in as usr_77 in room 1 of the world server stand-in (NetTests.Enter: the main scene's managers from start/'s
        /// builder), with the common menu (the main menu, the avatar menu) from its prefab set up as the main scene does.
        /// </summary>
        static void EnterRoomOne()
        {
            WorldServer.Start(0);
            NetTests.Enter();
            // The original avatar the login names (the plain one the service gives a new account).
            UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = new Delta.Network.Container.AvatarInfo { binaryCode = WebApiServer.PlainAvatarCode, binaryVersion = 1 };
            _ = NetworkPlayerManager.Instance;
            IW_Bridge.Instance.Initialize();
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/CommonMenu")).GetComponent<CommonMenu>().Initialize();
        }

        static NetTests.Peer EnterWithAnotherClient()
        {
            EnterRoomOne();
            return new NetTests.Peer(WorldServer.Port);
        }

        /// <summary>Taps the other player's avatar (its small profile, as the hand controller does on a hit), then the panel's profile button: Aki's profile opens.</summary>
        static ProfilePopup OpenAkisProfile(UiColliderOtherPlayer tap)
        {
            Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
            tap.ButtonAction_play();
            var panel = MainMenu.Instance.SimpleOtherPlayerController;
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal("usr_90", panel.GetCharcterUUID());
            return PressProfile();
        }

        /// <summary>A button the user sees, pressed.</summary>
        static void Press(Component button)
        {
            Assert.True(button.gameObject.activeInHierarchy, button.name + " is not shown");
            UiListTests.Click(button);
        }

        /// <summary>The OK of the notice an action's result shows.</summary>
        static void CloseNotice()
        {
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk ok && ok.phase == PopupBase.Phase.View, 5), Errors);
            Press(PopupManager.Instance.GetPopup().transform.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() == null || !PopupManager.Instance.GetPopup().isActiveAndEnabled, 5));
        }

        /// <summary>The other-player panel's profile button (the panel open on Aki).</summary>
        static ProfilePopup PressProfile()
        {
            Press(MainMenu.Instance.SimpleOtherPlayerController.transform.Find("Profile"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ProfilePopup p && p.transform.Find("BackGround/Name").GetComponent<Text>().text == "Aki", 5), Errors);
            return (ProfilePopup)PopupManager.Instance.GetPopup();
        }

        [Fact]
        public void ClickingAnotherPlayersAvatarOpensTheirProfile()
        {
            OnTheMainThread();
            using var peer = EnterWithAnotherClient();
            var (other, tap) = NearPlayer(peer);
            Assert.Equal("OtherSmallProfile", tap.tag);
            var profile = OpenAkisProfile(tap);
            Assert.Equal("usr_90", profile.transform.Find("BackGround/Uuid").GetComponent<Text>().text);
            // Another user's buttons: close and report, not the user's own edits.
            Assert.Equal((true, true, false), (profile.transform.Find("BackGround/Buttons/Bar/Close").gameObject.activeSelf, profile.transform.Find("BackGround/Buttons/Bar/Report").gameObject.activeSelf, profile.transform.Find("BackGround/Mine/Edit").gameObject.activeSelf));
            EngineLoop.RunFrames(10);
            Assert.True(Errors == "", Errors);
        }
    
        [Fact]
        public void AFriendRequestReachesTheOtherAndAcceptingOnesMakesBothFriends()
        {
            OnTheMainThread();
            using var peer = EnterWithAnotherClient();
            var profile = OpenAkisProfile(NearPlayer(peer).Item2);
            Transform Friend(string button) => profile.transform.Find("BackGround/Friend/" + button);
            // No relation yet: the request button; pressed, Aki has the user's request (its notice takes the profile's place),
            // and the profile opened again offers to withdraw it.
            Assert.True(Friend("Registration").gameObject.activeSelf);
            Press(Friend("Registration"));
            CloseNotice();
            Assert.Equal(new[] { ("usr_77", "usr_90") }, WebApiServer.FriendRequests);
            profile = PressProfile();
            Assert.True(EngineLoop.RunUntil(() => Friend("Reject").gameObject.activeSelf, 5), Errors);
            Press(Friend("Reject"));
            CloseNotice();
            Assert.Empty(WebApiServer.FriendRequests);

            // Aki's client sends the user a request: Aki's profile, opened again, offers to accept it; accepted, both are friends.
            WebApiServer.FriendRequests.Add(("usr_90", "usr_77"));
            profile = PressProfile();
            Assert.True(EngineLoop.RunUntil(() => Friend("Accept").gameObject.activeSelf, 5), Errors);
            var count = profile.transform.Find("BackGround/FriendCount").GetComponent<Text>();
            Press(Friend("Accept"));
            Assert.True(EngineLoop.RunUntil(() => UserInfoManager.Instance.UserInfo.FriendUserDic.ContainsKey("usr_90"), 5), Errors);
            Assert.Equal(new[] { ("usr_77", "usr_90"), ("usr_90", "usr_77") }, WebApiServer.Friends.OrderBy(f => f.Item1));
            Assert.Equal("1", count.text);
            Assert.True(Errors == "", Errors);
        }
    
        /// <summary>
        /// The user, logged in through start/'s scenes and the title, in a room of their own entered through the worlds page
        /// (ContentTests.EnterOwnRoom: room 40, which the user created), where Aki's client is; Aki stands near, Aki's avatar
        /// record the user's with Aki's uuid (as long as the user's).
        /// </summary>
        static NetTests.Peer InTheUsersOwnRoomWithAki()
        {
            Setup.StartTheWebApi();
            string aki = "usr_" + Guid.NewGuid();
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 90, characterUuid = aki, name = "Aki" });
            NetTests.Peer peer = null;
            ContentTests.EnterOwnRoom("{\"name\": \"Ground\"}", out _, () => peer = new NetTests.Peer(WorldServer.Port, 90, 40));
            string me = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            var record = WorldPlayersTests.OtherAvatar(peer, out ushort offset, me);
            NamedAki(record, WebApiServer.Accounts.Single(a => a.characterUuid == me).name);
            WorldPlayersTests.Stand(peer, record, offset, aki, 2f, me);
            Assert.True(EngineLoop.RunUntil(() => OtherAvatarManager.Instance.GetAvatarObject(aki) != null, 5), RoomTests.Diag());
            return peer;
        }

        /// <summary>The player's name (its length and text) in an avatar record made Aki's.</summary>
        static void NamedAki(byte[] record, string name)
        {
            int at = record.AsSpan().IndexOf(System.Text.Encoding.UTF8.GetBytes(name));
            BitConverter.GetBytes(3).CopyTo(record, at - 4);
            "Aki"u8.CopyTo(record.AsSpan(at));
        }

        /// <summary>Aki's row of the HUD's member list (room/user_list: the players the world server has joined) pressed: Aki's profile.</summary>
        static ProfilePopup AkisProfileFromTheMemberList()
        {
            Press(MainMenu.Instance.transform.Find("HUDBottom/UserList"));
            Transform Rows() => PopupManager.Instance.GetPopup().transform.Find("List/Grid/Content");
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupAreaMember && Rows().Cast<Transform>().Any(r => r.Find("Name").GetComponent<Text>().text == "Aki"), 5), RoomTests.Diag());
            Press(Rows().Cast<Transform>().Single(r => r.Find("Name").GetComponent<Text>().text == "Aki"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ProfilePopup p && p.transform.Find("BackGround/Name").GetComponent<Text>().text == "Aki", 5), RoomTests.Diag());
            return (ProfilePopup)PopupManager.Instance.GetPopup();
        }

        [Fact]
        public void TheRoomsOwnerAppointsAndDismissesAnotherPlayerAsStaff()
        {
            using var peer = InTheUsersOwnRoomWithAki();
            // The room the user is in names the user its owner, as its answer did.
            var room = UserInfoManager.Instance.UserInfo.JoinRoomInfo;
            Assert.Equal(new[] { UserInfoManager.Instance.UserInfo.LoginInfo.characterId }, room.ownerCharacterIds);
            void Staff()
            {
                Press(AkisProfileFromTheMemberList().transform.Find("BackGround/Others/Staff"));
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Errors);
                ((Common2ButtonPopup)PopupManager.Instance.GetPopup()).Event1();
            }
            // Appointed from Aki's profile: the server's room has Aki as staff, and so has the room the user is in.
            Staff();
            Assert.True(EngineLoop.RunUntil(() => room.ownerCharacterIds.Contains(90), 5), Errors);
            Assert.Equal(new[] { 90 }, WebApiServer.RoomStaff[40]);
            // Its notice closed, dismissed from Aki's profile opened again.
            CloseNotice();
            Staff();
            Assert.True(EngineLoop.RunUntil(() => !room.ownerCharacterIds.Contains(90), 5), Errors);
            Assert.Empty(WebApiServer.RoomStaff[40]);
            Assert.True(Errors == "", Errors);
        }
    
        [Fact]
        public void TheRoomsOwnerAppointsAndDismissesAnotherPlayerAsCastFromTheHostFunctions()
        {
            using var peer = InTheUsersOwnRoomWithAki();
            var profile = AkisProfileFromTheMemberList();
            // Aki's profile's host functions offer the one of the two that applies; pressed, the server's room changes, and the notice
            // closed, Aki's profile is back.
            void HostFunction(string shown, string hidden, bool cast)
            {
                Press(profile.transform.Find("BackGround/Buttons/Bar/HostFunction"));
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is HostFunctionPopup h && h.phase == PopupBase.Phase.View, 5), Errors);
                var functions = PopupManager.Instance.GetPopup().transform.Find("Scroll/Content");
                Assert.False(functions.Find(hidden).gameObject.activeSelf);
                Press(functions.Find(shown));
                Assert.True(EngineLoop.RunUntil(() => WebApiServer.RoomCasts.TryGetValue(40, out var c) && c.Contains(90) == cast, 5), Errors);
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk ok && ok.phase == PopupBase.Phase.View, 5), Errors);
                Press(PopupManager.Instance.GetPopup().transform.Find("Ok"));
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() == profile && profile.phase == PopupBase.Phase.View, 5), Errors);
            }
            HostFunction("CastAppointment", "CastDismissal", true);
            HostFunction("CastDismissal", "CastAppointment", false);
            Assert.True(Errors == "", Errors);
        }
    
        [Fact]
        public void AnotherPlayerIsReportedFromTheirProfileWithTheTextWritten()
        {
            OnTheMainThread();
            using var peer = EnterWithAnotherClient();
            var profile = OpenAkisProfile(NearPlayer(peer).Item2);
            Press(profile.transform.Find("BackGround/Buttons/Bar/Report"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ReportTextEdit r && r.phase == PopupBase.Phase.View, 5), Errors);
            var report = PopupManager.Instance.GetPopup();
            report.transform.Find("Comment/Input").GetComponent<InputField>().text = "rude words";
            Press(report.transform.Find("Decision"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Errors);
            ((Common2ButtonPopup)PopupManager.Instance.GetPopup()).Event1();
            // The server holds the report as sent.
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.KickReports.Count == 1, 5), Errors);
            Assert.Equal(("usr_90", "room_0001", "rude words"), (WebApiServer.KickReports[0]["suspect_character_uuid"], WebApiServer.KickReports[0]["room_uuid"], WebApiServer.KickReports[0]["report_text"]));
            Assert.True(Errors == "", Errors);
        }

        /// <summary>The profile's settings (gear) entry N pressed: its confirmation opens and stays; confirmed.</summary>
        static void Setting(ProfilePopup profile, int n)
        {
            Press(profile.transform.Find("BackGround/Others/Settings"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is CommonSetting c && c.phase == PopupBase.Phase.View, 5), Errors);
            Press(PopupManager.Instance.GetPopup().transform.Find("List").GetChild(n));
            EngineLoop.RunFrames(30);
            Assert.True(PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View && c.isActiveAndEnabled, Errors);
            ((Common2ButtonPopup)PopupManager.Instance.GetPopup()).Event1();
        }

        [Fact]
        public void AnotherPlayerIsKickedFromTheSettingsOfTheirProfile()
        {
            OnTheMainThread();
            using var peer = EnterWithAnotherClient();
            Setting(OpenAkisProfile(NearPlayer(peer).Item2), 2);
            // The server has the kick as sent, and the user's client shuts Aki out.
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.KickReports.Count == 1, 5), Errors);
            Assert.Equal(("usr_90", "room_0001"), (WebApiServer.KickReports[0]["suspect_character_uuid"], WebApiServer.KickReports[0]["room_uuid"]));
            CloseNotice();
            Assert.True(Delta.Network.ReportManager.Instance.BlockUserDic.ContainsKey("usr_90"));
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void AnotherPlayersNameInTheRoomLogOpensTheirProfile()
        {
            OnTheMainThread();
            using var peer = EnterWithAnotherClient();
            NearPlayer(peer);
            // The user's settings the login restores (open chat for all), the chat log opened from the HUD; Aki says a line in
            // the room: the log shows it.
            Delta.Core.Utility.AppConfig.Instance.RestoreEnvSetting();
            Press(MainMenu.Instance.transform.Find("HUDBottom/Log"));
            peer.Send(41, (byte)0, NetTests.ChatLine("m2", "hi all", "usr_90", "Aki", ClientReceiver.ChannelType.C_WORLD), (byte)0);
            var log = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.Area).transform.Find("RTLog/Scroll/Content");
            Transform line = null;
            Assert.True(EngineLoop.RunUntil(() => (line = log.GetComponentsInChildren<UiRTLogNode>().Select(n => n.transform).FirstOrDefault(n => n.Find("Body").GetComponent<Text>().text.Contains("[Aki]"))) != null, 5), Errors);
            // The line tapped shows its buttons (another's line: profile and report); its profile button opens Aki's profile.
            Press(line.Find("Tap"));
            Assert.Equal((true, true, false), (line.Find("Buttons/Profile").gameObject.activeInHierarchy, line.Find("Buttons/Report").gameObject.activeSelf, line.Find("Buttons/Request").gameObject.activeSelf));
            Press(line.Find("Buttons/Profile"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ProfilePopup p && p.transform.Find("BackGround/Uuid").GetComponent<Text>().text == "usr_90", 5), Errors);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void TheHudsMemberListShowsTheRoomsPlayersAndARowOpensThatPlayersProfile()
        {
            OnTheMainThread();
            EnterRoomOne();
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 90, characterUuid = "usr_90", name = "Aki" });
            using var peer = new NetTests.Peer(WorldServer.Port, 90);
            Press(MainMenu.Instance.transform.Find("HUDBottom/UserList"));
            // The list has the room's players (room/user_list: those the world server has joined), Aki among them.
            Transform Rows() => PopupManager.Instance.GetPopup().transform.Find("List/Grid/Content");
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupAreaMember && Rows().Cast<Transform>().Any(r => r.Find("Name").GetComponent<Text>().text == "Aki"), 5), Errors);
            var aki = Rows().Cast<Transform>().Single(r => r.Find("Name").GetComponent<Text>().text == "Aki");
            Press(aki);
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ProfilePopup p && p.transform.Find("BackGround/Uuid").GetComponent<Text>().text == "usr_90", 5), Errors);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void AnotherPlayersFriendListOpensTheProfileOfAFriendChosen()
        {
            OnTheMainThread();
            using var peer = EnterWithAnotherClient();
            // Aki and Mio are friends.
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 80, characterUuid = "usr_80", name = "Mio" });
            WebApiServer.Friends.UnionWith(new[] { ("usr_90", "usr_80"), ("usr_80", "usr_90") });
            var profile = OpenAkisProfile(NearPlayer(peer).Item2);
            Press(profile.transform.Find("BackGround/FriendList"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupProfileSocialList l && l.transform.Find("Grid/Content").childCount == 1, 5), Errors);
            var mio = PopupManager.Instance.GetPopup().transform.Find("Grid/Content").GetChild(0);
            Assert.Equal("Mio", mio.Find("Name").GetComponent<Text>().text);
            Press(mio);
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ProfilePopup p && p.transform.Find("BackGround/Uuid").GetComponent<Text>().text == "usr_80", 5), Errors);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void AFriendIsBlockedFromTheSettingsOfTheirProfileAndUnblockedFromTheirProfileOpenedFromTheUsersFriendList()
        {
            OnTheMainThread();
            using var peer = EnterWithAnotherClient();
            WebApiServer.Friends.UnionWith(new[] { ("usr_77", "usr_90"), ("usr_90", "usr_77") });
            Setting(OpenAkisProfile(NearPlayer(peer).Item2), 0);
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Blocks.Contains(("usr_77", "usr_90")), 5), Errors);
            CloseNotice();
            // The user's block list has Aki; Aki's avatar goes, and with it the panel on Aki.
            Assert.True(UserInfoManager.Instance.UserInfo.CheckBlockList("usr_90"));
            Assert.True(EngineLoop.RunUntil(() => !MainMenu.Instance.SimpleOtherPlayerController.gameObject.activeInHierarchy, 5), Errors);
            // The user's own profile (the game menu's) and its friend list reach Aki's profile, whose settings now unblock.
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var page = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(EngineLoop.RunUntil(() => page.transform.Find("BackGround/Uuid").GetComponent<Text>().text == "usr_77", 5), Errors);
            Press(page.transform.Find("BackGround/FriendList"));
            Transform Row() => PopupManager.Instance.GetPopup() is PopupProfileSocialList l && l.transform.Find("Grid/Content").childCount == 1 ? l.transform.Find("Grid/Content").GetChild(0) : null;
            Assert.True(EngineLoop.RunUntil(() => Row()?.Find("Name").GetComponent<Text>().text == "Aki", 5), Errors);
            Press(Row());
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ProfilePopup p && p.transform.Find("BackGround/Uuid").GetComponent<Text>().text == "usr_90", 5), Errors);
            Setting((ProfilePopup)PopupManager.Instance.GetPopup(), 0);
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Blocks.Count == 0 && !UserInfoManager.Instance.UserInfo.CheckBlockList("usr_90"), 5), Errors);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void TheUsersOwnProfileShowsTheRoomTheUserIsIn()
        {
            OnTheMainThread();
            EnterRoomOne();
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var page = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(EngineLoop.RunUntil(() => page.transform.Find("BackGround/Uuid").GetComponent<Text>().text == "usr_77", 5), Errors);
            // Its room button: the room's detail (profile/detail's room: where the world server has the user).
            Press(page.transform.Find("BackGround/Room"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is WorldDetail d && d.phase == PopupBase.Phase.View, 5), Errors);
            Assert.Equal("Lobby", PopupManager.Instance.GetPopup().transform.Find("RoomName").GetComponent<Text>().text);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void AnotherPlayersProfileShowsTheRoomTheyAreInWhoseDetailsJoinTakesTheUserThere()
        {
            // Aki (usr_90) is in room 1 when the user comes in: the main scene as a user reaches it (start/'s scenes, the
            // title's start; the partial scene of the other tests has no device rig for the loading screen, and the MainScene
            // its code makes runs a start of its own), in its default room, the first world's tutorial closed.
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 90, characterUuid = "usr_90", name = "Aki" });
            WebApiServer.Rooms.Add(new WebApiServer.Room { roomId = 2, roomUuid = "room_0002", roomName = "Hall" });
            Setup.StartTheWebApi();
            WorldServer.Start(0);
            using var peer = new NetTests.Peer(WorldServer.Port, 90);
            WebApiTests.StartApp();
            WebApiTests.PressStartOnTheTitle();
            Assert.True(EngineLoop.RunUntil(() => RoomTests.InRoom("room_0001") && PopupManager.Instance.GetPopup() is PopupTutrial t && t.phase == PopupBase.Phase.View, 30), RoomTests.Diag());
            Press(PopupManager.Instance.GetPopup().transform.Find("Close"));
            // Aki's row of the HUD's member list opens Aki's profile; its room button, the room's detail; its join, confirmed.
            Press(MainMenu.Instance.transform.Find("HUDBottom/UserList"));
            Transform Rows() => PopupManager.Instance.GetPopup().transform.Find("List/Grid/Content");
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupAreaMember && Rows().Cast<Transform>().Any(r => r.Find("Name").GetComponent<Text>().text == "Aki"), 5), RoomTests.Diag());
            // Aki has gone on to room 2 (their client there).
            peer.Dispose();
            using var there = new NetTests.Peer(WorldServer.Port, 90, 2);
            Press(Rows().Cast<Transform>().Single(r => r.Find("Name").GetComponent<Text>().text == "Aki"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ProfilePopup p && p.transform.Find("BackGround/Name").GetComponent<Text>().text == "Aki", 5), RoomTests.Diag());
            Press(PopupManager.Instance.GetPopup().transform.Find("BackGround/Room"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is WorldDetail d && d.phase == PopupBase.Phase.View, 5), RoomTests.Diag());
            var detail = PopupManager.Instance.GetPopup().transform;
            Assert.Equal("Hall", detail.Find("RoomName").GetComponent<Text>().text);
            Press(detail.Find("Go"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), RoomTests.Diag());
            Press(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            // room/allow for Aki's room, and the user is in it: the main menu's top names it.
            Assert.True(EngineLoop.RunUntil(() => RoomTests.InRoom("room_0002"), 30), RoomTests.Diag());
            Assert.Contains(WebApiServer.Received, r => r.Api == "room/allow" && r["room_uuid"] == "room_0002");
            Assert.Equal("Hall", MainMenu.Instance.Top.transform.Find("RoomName").GetComponent<Text>().text);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void TheAvatarDetailOfAnotherPlayersProfileOpensAndCloses()
        {
            OnTheMainThread();
            using var peer = EnterWithAnotherClient();
            var profile = OpenAkisProfile(NearPlayer(peer).Item2);
            Press(profile.transform.Find("BackGround/AvatarArea/Detail"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupDetailAvatar d && d.phase == PopupBase.Phase.View, 5), Errors);
            Press(PopupManager.Instance.GetPopup().transform.Find("Close"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() == null || !PopupManager.Instance.GetPopup().isActiveAndEnabled, 5), Errors);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void AnotherPlayerIsInvitedToTheUsersRoomFromTheirProfile()
        {
            OnTheMainThread();
            using var peer = EnterWithAnotherClient();
            var profile = OpenAkisProfile(NearPlayer(peer).Item2);
            Press(profile.transform.Find("BackGround/Others/Invite"));
            CloseNotice();
            Assert.Equal(new[] { ("room_0001", "usr_77", "usr_90") }, WebApiServer.RoomInvites);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void TheUsersRegistrationIsEditedSavedAndShownAgain()
        {
            OnTheMainThread();
            EnterRoomOne();
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var page = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(EngineLoop.RunUntil(() => page.transform.Find("BackGround/Uuid").GetComponent<Text>().text == "usr_77", 5), Errors);
            PopupEditRegistration Edit()
            {
                Press(page.transform.Find("BackGround/Mine/EditRegistration"));
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupEditRegistration e && e.phase == PopupBase.Phase.View, 5), Errors);
                return (PopupEditRegistration)PopupManager.Instance.GetPopup();
            }
            InputField Field(PopupEditRegistration e, string name) => e.transform.Find("Fields/" + name).GetComponent<InputField>();
            // Written and decided: the server keeps it.
            var edit = Edit();
            (Field(edit, "FirstName").text, Field(edit, "LastName").text, Field(edit, "Mail").text, Field(edit, "Company").text) = ("Mika", "Sato", "mika@example.com", "Acme");
            Press(edit.transform.Find("Ok"));
            CloseNotice();
            Assert.Equal(("Mika", "Acme"), (WebApiServer.BusinessInfos["usr_77"]["first_name"], WebApiServer.BusinessInfos["usr_77"]["company"]));
            // Opened again, it shows what was saved (profile/detail's answer).
            edit = Edit();
            Assert.True(EngineLoop.RunUntil(() => Field(edit, "Mail").text == "mika@example.com", 5), Errors);
            Assert.Equal(("Sato", "Acme", ""), (Field(edit, "LastName").text, Field(edit, "Company").text, Field(edit, "Position").text));
            Assert.True(Errors == "", Errors);
        }

        // In room one with Aki's friend request: the my-info menu from its prefab as start/'s main scene builder makes it, set up
        // as the main scene does; its HUD's my-info (the user's profile page first), the profile tab's friend requests: Aki's row.
        Transform AkisRequestRow(out Delta.Ui.MenuInstance menu)
        {
            OnTheMainThread();
            EnterRoomOne();
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 90, characterUuid = "usr_90", name = "Aki" });
            WebApiServer.FriendRequests.Add(("usr_90", "usr_77"));
            var m = menu = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/_Main/MenuInstance")).GetComponent<Delta.Ui.MenuInstance>();
            m.Initialize();
            Press(m.transform.Find("HUD/MyInfo"));
            Assert.True(EngineLoop.RunUntil(() => m.MyInfo.GetComponentInChildren<Delta.Ui.ProfileContentPage>()?.transform.Find("UserID").GetComponent<Text>().text == "usr_77", 5), Errors);
            Press(m.MyInfo.transform.Find("Tabs/Profile/FriendRequest"));
            Transform Row() => m.MyInfo.GetComponentInChildren<RequestOperatorGridScrollCell>()?.transform;
            Assert.True(EngineLoop.RunUntil(() => Row()?.Find("Name").GetComponent<Text>().text == "Aki", 5), Errors);
            return Row();
        }

        [Fact]
        public void AFriendRequestIsApprovedOnTheMyInfoPagesRequestList()
        {
            // Aki's row on the my-info page's friend requests, approved.
            Press(AkisRequestRow(out _).Find("Approve"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Errors);
            ((Common2ButtonPopup)PopupManager.Instance.GetPopup()).Event1();
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Friends.Count == 2, 5), Errors);
            Assert.Empty(WebApiServer.FriendRequests);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void NameCardsAreTradedBothWaysWithAnotherPlayerInAnEventRoomWhoseTicketAllowsIt()
        {
            // The user (Mika, whose card is saved) holds the fair's ticket, which allows trades; Aki (usr_9090: a uuid as long as
            // the user's, put in the user's avatar record below) is in its area's room.
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 90, characterUuid = "usr_9090", name = "Aki" });
            WebApiServer.BusinessInfos["usr_mika"] = new() { ["first_name"] = "Mika", ["last_name"] = "Sato", ["mail"] = "mika@example.com", ["company"] = "Acme" };
            var hall = new WebApiServer.Room { roomId = 9, roomUuid = "room_0009", roomName = "Fair", eventId = 5 };
            WebApiServer.Rooms.Add(hall);
            var ticket = new WebApiServer.Ticket { eventId = 5, name = "Fair", isProfileExchange = true };
            ticket.areas.Add(new WebApiServer.Area { roomUuid = hall.roomUuid, name = "Booths", avatars = { WebApiServer.PlainAvatarCode } });
            Setup.StartTheWebApi();
            var page = RoomTests.TicketPage(ticket);
            using var peer = new NetTests.Peer(WorldServer.Port, 90, 9);
            // The ticket's area entered through the ticket page as the avatar it offers; Aki stands near.
            UiAccountTests.Click(page.ticketContentInfo.gridScroll.GetComponent<ScrollRect>().content.GetChild(0).Find("Entry"));
            Assert.True(EngineLoop.RunUntil(() => page.isEndInitAreaList_ && page.areaContentInfo.root.activeInHierarchy, 10), RoomTests.Diag());
            UiAccountTests.Click(page.areaContentInfo.gridScroll.GetComponent<ScrollRect>().content.GetChild(0));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is AreaDetail d && d.phase == PopupBase.Phase.View, 5), RoomTests.Diag());
            Press(PopupManager.Instance.GetPopup().transform.Find("Go"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupAvatarListView v && v.phase == PopupBase.Phase.View && v.GetComponentInChildren<NodeAvatar>() != null, 5), RoomTests.Diag());
            var avatars = PopupManager.Instance.GetPopup().transform;
            UiAccountTests.Click(avatars.GetComponentInChildren<NodeAvatar>().transform);
            Press(avatars.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => RoomTests.InRoom(hall.roomUuid), 30), RoomTests.Diag());
            // Aki's avatar record: the user's, with Aki's uuid and name (its length and text) put in.
            var record = WorldPlayersTests.OtherAvatar(peer, out ushort offset, "usr_mika");
            NamedAki(record, "Mika");
            WorldPlayersTests.Stand(peer, record, offset, "usr_9090", 2f, "usr_mika");
            Assert.True(EngineLoop.RunUntil(() => OtherAvatarManager.Instance.GetAvatarObject("usr_9090") != null, 5), RoomTests.Diag());
            CommonNameTradeButtonPopup TradePopup()
            {
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is CommonNameTradeButtonPopup p && p.phase == PopupBase.Phase.View, 5), RoomTests.Diag());
                return (CommonNameTradeButtonPopup)PopupManager.Instance.GetPopup();
            }
            const string card = "Sato Mika\nAcme\nmika@example.com";

            // Aki's client asks the user for a trade as the app sends it (header, target, sender, name's length and name).
            var request = new byte[2 + 64 + 64 + 4 + 23];
            MrsGen.set_str(request, 2, "usr_mika", 64);
            MrsGen.set_str(request, 66, "usr_9090", 64);
            MrsGen.set_i32(request, 130, 23);
            MrsGen.set_str(request, 134, "Aki", 23);
            peer.Send(9, peer.EntityId, (ushort)MunObjSync.NearcastType.PROFILE_TRADE_APP_SEND, 0f, (byte)0, request);
            // The user sees its notice; pressed, the trade popup shows the card Aki gets (profile/exchange/detail); OK: the
            // stand-in holds the trade, and Aki's client is told it is done.
            NameCardTradeInvite notice = null;
            Assert.True(EngineLoop.RunUntil(() => (notice = MainMenu.Instance.getReceiveInviteRequestPos.GetComponentInChildren<NameCardTradeInvite>()) != null, 5), RoomTests.Diag());
            Press(notice.transform.Find("Button"));
            Assert.Equal(card, TradePopup().transform.Find("Scroll/Message").GetComponent<Text>().text);
            Press(TradePopup().transform.Find("Button1"));
            CloseNotice();
            Assert.Equal(new[] { (5, "usr_mika", "usr_9090") }, WebApiServer.NameCardTrades);
            Assert.Contains(WebApiServer.Received, r => r.Api == "profile/exchange/detail" && r["character_uuid"] == "usr_mika");
            (ushort type, string target, string sender, string name) Told()
            {
                var got = peer.Next(12);
                got.ReadBytes(16);
                var type = got.ReadUInt16();
                var data = got.ReadBytes(got.ReadInt32());
                string Str(uint at, uint size) { string text = ""; MrsGen.get_str(data, at, ref text, size); return text; }
                return (type, Str(2, 64), Str(66, 64), Str(134, (uint)MrsGen.get_i32(data, 130)));
            }
            Assert.Equal(((ushort)MunObjSync.NearcastType.PROFILE_TRADE_APP_SEND_COMP, "usr_9090", "usr_mika", "Mika"), Told());

            // The user asks Aki: Aki's profile (the HUD's member list) has the trade button; its popup shows the user's card, and
            // OK sends Aki's client the request.
            Press(AkisProfileFromTheMemberList().transform.Find("BackGround/Buttons/Bar/ProfileTrade"));
            Assert.Equal(card, TradePopup().transform.Find("Scroll/Message").GetComponent<Text>().text);
            Press(TradePopup().transform.Find("Button1"));
            // Told it went out; its OK leaves the member list showing.
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk ok && ok.phase == PopupBase.Phase.View, 5), RoomTests.Diag());
            Press(PopupManager.Instance.GetPopup().transform.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupAreaMember m && m.phase == PopupBase.Phase.View, 5), RoomTests.Diag());
            Assert.Equal(((ushort)MunObjSync.NearcastType.PROFILE_TRADE_APP_SEND, "usr_9090", "usr_mika", "Mika"), Told());
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void TheUsersProfileTextIsEditedOnTheMyInfoPageAndSaved()
        {
            OnTheMainThread();
            EnterRoomOne();
            _ = (bool)Delta.Core.Utility.WordChecker.Instance;
            var menu = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/_Main/MenuInstance")).GetComponent<Delta.Ui.MenuInstance>();
            menu.Initialize();
            Press(menu.transform.Find("HUD/MyInfo"));
            Delta.Ui.ProfileContentPage page = null;
            Assert.True(EngineLoop.RunUntil(() => (page = menu.MyInfo.GetComponentInChildren<Delta.Ui.ProfileContentPage>())?.transform.Find("UserID").GetComponent<Text>().text == "usr_77", 5), Errors);
            // The page's profile edit: the text written and decided shows on the page.
            Press(page.transform.Find("ProfileChange"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupProfileCommentEdit e && e.phase == PopupBase.Phase.View, 5), Errors);
            var edit = PopupManager.Instance.GetPopup().transform;
            edit.Find("Input").GetComponent<InputField>().text = "Hello from Mika";
            Press(edit.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => page.transform.Find("Comment/Text").GetComponent<Text>().text == "Hello from Mika", 5), Errors);
            // The server keeps it: the game menu's Profile (profile/detail) shows it.
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var profile = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(EngineLoop.RunUntil(() => profile.transform.Find("BackGround/Profile").GetComponent<Text>().text == "Hello from Mika", 5), Errors);
            Assert.True(Errors == "", Errors);
        }

        [Fact]
        public void AnotherPlayerIsBlockedFromTheFunctionsOfTheirMyInfoProfilePage()
        {
            // Aki's request row's detail: Aki's profile page, its functions, block, confirmed: the server holds the block.
            Press(AkisRequestRow(out var menu).Find("Detail"));
            Delta.Ui.ProfileContentPage page = null;
            Assert.True(EngineLoop.RunUntil(() => (page = menu.MyInfo.GetComponentInChildren<Delta.Ui.ProfileContentPage>())?.transform.Find("UserID").GetComponent<Text>().text == "usr_90", 5), Errors);
            Press(page.transform.Find("Func/Button"));
            // It stays in its open phase (its entry plays no opening): its buttons are live once it is the top popup.
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupOtherProfileFunc, 5), Errors);
            Press(PopupManager.Instance.GetPopup().transform.Find("Block"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Errors);
            Press(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            CloseNotice();
            Assert.Equal(new[] { ("usr_77", "usr_90") }, WebApiServer.Blocks);
            Assert.True(Errors == "", Errors);
        }
    }
}
