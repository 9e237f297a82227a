using System;
using System.Collections;
using System.IO;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Asset_Bundle;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Core.Language;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Network.RealTime;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.World;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// 004's networking against the web API stand-in, which the client reaches as its HTTP proxy:
    /// login, master data, the world list, thumbnails and direct messages.
    /// </summary>
    [Collection("engine")]
    public class WebApiTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();

        public WebApiTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
            lock (log) log.Clear();
        }

        public void Dispose()
        {
            WebApiServer.Tickets.Clear();
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            run.Dispose();
        }

        /// <summary>
        /// The app's start as start/ runs it (in a Setup.NewRun): its first scene (AppStarter, the version check naming the
        /// bundle server; the build's flow set on it as a scene value), then the title scene; the calls it made are cleared.
        /// </summary>
        internal static void StartApp(AppConfig.FlowType flow = AppConfig.FlowType.Default)
        {
            Start.Program.RegisterScenes();
            UnityEngine.SceneManagement.SceneManager.Scenes[Start.Program.FirstScene] = () => Start.Program.BuildStartScene().flowType = flow;
            UnityEngine.SceneManagement.SceneManager.LoadScene(Start.Program.FirstScene);
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Normerel_Title", 20), Diag());
            WebApiServer.Received.Clear();
        }

        /// <summary>A master .db as the server serves it: the item table with the given rows.</summary>
        static byte[] ItemDb(params (int id, string name)[] items)
        {
            return Setup.MasterDb("create table mst_item (item_id integer primary key, item_name text, sort_no integer)",
                "insert into mst_item (item_id, item_name, sort_no) values (?, ?, ?)", items.Select(i => new object[] { i.id, i.name, i.id }).ToArray());
        }

        static readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
        static WebApiTests() { Application.logMessageReceived += (m, st, t) => { lock (log) log.Add(t + ": " + m); }; }
        /// <summary>What a failed wait shows: the calls the server got and the warnings and errors logged.</summary>
        internal static string Diag() => "calls: " + string.Join(",", WebApiServer.Received.Select(r => r.Api)) + "\n" + string.Join("\n", log.Where(l => !l.StartsWith("Log")).Distinct().Take(40));

        /// <summary>
        /// The title's buttons only, pressed as the event system gives them: the terms agreed to, the login mode left at Auto
        /// (the start's own), start; the calls made before the start (the terms' text) are cleared.
        /// </summary>
        internal static void PressStartOnTheTitle()
        {
            Setup.AgreeToTheTerms();
            WebApiServer.Received.Clear();
            UiAccountTests.Click(TitleUi.Instance.startLoginButton.transform);
        }

        /// <summary>
        /// Goes on to the main scene through the title's start button; the main scene logs in and goes on with its start afterwards,
        /// taking the player into its default room on the world server stand-in (started here, stopped by the caller's Dispose).
        /// </summary>
        internal static MainScene LogIn()
        {
            WorldServer.Start(0);
            StartApp();
            PressStartOnTheTitle();
            Assert.True(EngineLoop.RunUntil(() => !string.IsNullOrEmpty(Login?.characterUuid), 20), Diag());
            return MainScene.Instance;
        }

        internal static LoginInfomation Login => UserInfoManager.Instance.UserInfo?.LoginInfo;

        [Fact]
        public void MainSceneCreatesAnAccountLogsInLoadsItsBundlesAndShowsTheMainMenu()
        {
            LogIn();

            var account = WebApiServer.Accounts.Last();
            Assert.Equal(new[] { "account/create", "login" }, WebApiServer.Received.Select(r => r.Api).Take(2));
            Assert.Equal(account.characterUuid, Login.characterUuid);
            Assert.Equal(account.accountToken, Login.accountToken);
            Assert.Equal(account.accessKey, Login.accessKey);
            Assert.Equal("room_0001", UserInfoManager.Instance.UserInfo.DefaultInfo.DefaultRoomInfo.roomUuid);
            Assert.Equal(3f, IWClient.NearDistance);

            // Its bundle step reads the bundle server's manifest and the avatar shader package of its StreamingAssets, then
            // the main menu comes up (the common menu from its prefab), closed; 30 frames on, its avatar step (default avatars off,
            // as the app's start sets them) has loaded the original avatar the service gave the account and shown no error.
            Assert.True(EngineLoop.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.IsInitialized, 20), Diag());
            Assert.Contains(WebApiServer.Received, r => r.Api == "assetbundle/asset_bundle/download/Windows/Windows");
            Assert.Same(MenuSingleton<CommonMenu>.Instance.transform, MainMenu.Instance.transform.parent);
            Assert.True(MainMenu.Instance.Top.gameObject.activeInHierarchy);
            Assert.False(MainMenu.Instance.GameMenu.IsMenuActive());
            EngineLoop.RunFrames(30);
            Assert.Contains(WebApiServer.Received, r => r.Api.StartsWith("res/binary/download/") && r.Api.EndsWith("/" + account.avatarCode));
            Assert.True(UnityEngine.Object.FindObjectOfType<ErrorPopup>() == null, Diag());
            // Then it takes the player into its default room: room/allow lets it in (no ticket held in this flow) and the join names the Lobby.
            Assert.True(EngineLoop.RunUntil(() => UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomUuid == "room_0001", 10), Diag());
            // A few hundred frames on, and through the player's exit (every object unloaded), no exception was logged.
            EngineLoop.RunFrames(300);
            Application.Quit();
            EngineLoop.Tick();
            EngineLoop.Reset();
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void RefusedLoginShowsTheServersMessageAndLeavesTheUserLoggedOut()
        {
            WebApiServer.Errors["login"] = new WebApiError(WebApiServer.ErrorAuth, "login refused");
            StartApp();
            PressStartOnTheTitle();
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ErrorPopup>() != null, 20), Diag());

            var popup = UnityEngine.Object.FindObjectOfType<ErrorPopup>();
            Assert.Equal("login refused", popup.transform.Find("bg1/Body").GetComponent<Text>().text);
            Assert.True(WebRequestManager.Instance.isErrorLoadStop);
            EngineLoop.RunFrames(5);
            Assert.Equal("", Login.characterUuid ?? "");
            Assert.DoesNotContain(WebApiServer.Received, r => r.Api == "my/profile");
        }

        [Fact]
        public void ALoginAnsweredNgEndsTheStartsLoadingScreen()
        {
            WebApiServer.Errors["login"] = new WebApiError(0, "try later", "NG");
            StartApp();
            PressStartOnTheTitle();
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api == "login") && LoadManager.HasInstance, 20), Diag());
            Assert.True(EngineLoop.RunUntil(() => !LoadManager.HasInstance, 10), Diag());
            Assert.DoesNotContain(WebApiServer.Received, r => r.Api == "my/profile");
        }

        [Fact]
        public void MasterDataDownloadsTheListedDbAndItsRowsReadBack()
        {
            var db = ItemDb((7, "lamp"), (9, "chair"));
            WebApiServer.AddMaster("mst_item", 3, db);
            using var listed = Listed("mst_item");
            var main = LogIn();
            // The main scene's own download check (check_download, then MasterDataManager.DownloadCheck).
            var masters = MasterDataManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => Pending(masters) != null), Diag());
            UnityEngine.Object.Destroy(main.gameObject);
            Assert.Equal(1, Pending(masters));
            Assert.Equal(db.Length, masters.GetNeedUpdateVersionsSize());

            // The main scene's download step.
            bool done = false;
            masters.Init(ApplicationLanguage.Instance.Language);
            masters.StartCoroutine(Then(masters.DownloadMasters(), () => done = true));
            Assert.True(EngineLoop.RunUntil(() => done), Diag());

            // (The main scene may have begun its own download in the frame its check ended, before it was destroyed.)
            var call = WebApiServer.Received.Last(r => r.Api == "master_data/download/mst_item.db");
            Assert.Equal(Login.characterUuid, call["character_uuid"]);
            byte[] saved = File.ReadAllBytes(masters.MasterDataDir + "mst_item.db");
            Assert.Equal(db, saved);
            // The client's decryption key is a placeholder in this source, so the load after the save fails as it would.
            Assert.True(masters.IsFailed);
            var items = masters.GetMasterData<ItemMaster>();
            Assert.False(items.IsLoaded);

            // The saved .db read through the master's own load.
            items.LoadDB(saved, 3, 0, Application.temporaryCachePath + "/tmp_master/");
            Assert.Equal(3, items.Version);
            Assert.Equal(new[] { (7, "lamp"), (9, "chair") }, items.GetRecordValues<ItemRecord>().Select(r => (r.id, r.name)));
        }

        [Fact]
        public void WorldMenuListsTheServersWorldRoomsAndAPickedRoomJoins()
        {
            var garden = new WebApiServer.Room { roomId = 2, roomUuid = "room_" + Guid.NewGuid(), roomName = "Garden", needPassword = true };
            var cafe = new WebApiServer.Room { roomId = 3, roomUuid = "room_" + Guid.NewGuid(), roomName = "Cafe" };
            WebApiServer.Rooms.AddRange(new[] { garden, cafe });
            WorldServer.Start(0);
            int logged;
            lock (log) logged = log.Count;
            try
            {
                // The main scene takes the new player, with the avatar the service gave the account, into its default room, its
                // world loaded, the loading screen gone.
                StartApp();
                PressStartOnTheTitle();
                Assert.True(EngineLoop.RunUntil(() => UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomUuid == "room_0001" && !RoomManager.NowRequestJoin() && !LoadManager.HasInstance && IWClient.Instance.inRoom, 30), Diag());
                // A new player's first world shows the tutorial; its close button closes it.
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupTutrial t && t.phase == PopupBase.Phase.View, 5), Diag());
                UiListTests.Click(PopupManager.Instance.GetPopup().transform.Find("Close"));
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() == null, 5), Diag());

                // The worlds page as its menu button opens it.
                MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Room);
                var menu = UnityEngine.Object.FindObjectOfType<MenuWorlds>();
                Assert.True(EngineLoop.RunUntil(() => menu.GetComponentsInChildren<NodeRoom>().Length == 3), Diag());
                var cells = menu.GetComponentsInChildren<NodeRoom>().OrderBy(c => c.index).ToArray();
                Assert.Equal(new[] { "Lobby", "Garden", "Cafe" }, cells.Select(c => c.transform.Find("Name").GetComponent<Text>().text));
                Assert.Equal(new[] { false, true, false }, cells.Select(c => c.transform.Find("Password").gameObject.activeSelf));
                Assert.Equal(Login.characterUuid, WebApiServer.Received.Last(r => r.Api == "room/list")["character_uuid"]);

                // The Cafe picked: its detail's Go, then the confirmation's OK.
                UiListTests.Click(cells[2].transform);
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is WorldDetail d && d.phase == PopupBase.Phase.View, 5), Diag());
                UiListTests.Click(PopupManager.Instance.GetPopup().transform.Find("Go"));
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Diag());
                ((Common2ButtonPopup)PopupManager.Instance.GetPopup()).Event1();
                Assert.True(EngineLoop.RunUntil(() => RoomInfoManager.Instance.roomInfo?.roomUuid == cafe.roomUuid && !RoomManager.NowRequestJoin() && !LoadManager.HasInstance && IWClient.Instance.inRoom, 30), Diag());
                Assert.Equal(cafe.roomUuid, WebApiServer.Received.Last(r => r.Api == "room/allow")["room_uuid"]);
                Assert.Equal("Cafe", MainMenu.Instance.Top.transform.Find("RoomName").GetComponent<Text>().text);
                Assert.Contains((ulong)Login.characterId, WorldServer.Joined(cafe.roomId));
                Assert.True(UnityEngine.Object.FindObjectOfType<ErrorPopup>() == null, Diag());
                lock (log) Assert.DoesNotContain(log.Skip(logged), l => l.StartsWith("Exception"));
            }
            finally
            {
                WebApiServer.Rooms.Remove(garden);
                WebApiServer.Rooms.Remove(cafe);
                RoomManager.Reset();
                WorldServer.Stop();
            }
        }

        [Fact]
        public void TicketFlowMainSceneOpensTheTicketPageWithTheHeldTicketsShowingOfficialOnesOnlyWhenUsable()
        {
            // A ticket-flow build (its start scene's flow) on a new device, on this machine's OS (not the Windows it asks for): the
            // title, its screen hidden, warns first and waits for its OK (pressed a while later), then checks the version and shows
            // its screen. Its start asks account/token_check (no token saved: not valid) and opens the login popup; its Guest login
            // goes on to the main scene, which creates the account.
            StartApp(AppConfig.FlowType.Ticket);
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common3ButtonPopup, 20), Diag());
            EngineLoop.RunFrames(10);
            UiAccountTests.Click(Assert.IsType<Common3ButtonPopup>(PopupManager.Instance.GetPopup()).transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(Start.Program.TitleScreenUp, 20), Diag());
            Assert.Contains(WebApiServer.Received, r => r.Api == "check_version");
            PressStartOnTheTitle();
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupLoginAccount p && p.isActiveAndEnabled, 20), Diag());
            Assert.Equal("account/token_check", WebApiServer.Received.First().Api);
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Mail/Guest/Login"));
            // It logs in and, the name not yet set, opens the first-start name popup; the name given is saved by profile/edit.
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupFirstStartNameSet p && p.isActiveAndEnabled, 20), Diag());
            Assert.Equal("account/create", WebApiServer.Received.Skip(1).First().Api);
            var popup = PopupManager.Instance.GetPopup();
            popup.transform.Find("Input").GetComponent<InputField>().text = "Mika";
            UiAccountTests.Click(popup.transform.Find("Ok"));
            WebApiServer.Tickets.AddRange(new[]
            {
                new WebApiServer.Ticket { owner = Login.characterUuid, kind = 0, eventId = 1, name = "Concert" },
                new WebApiServer.Ticket { owner = Login.characterUuid, kind = 0, eventId = 2, name = "Sold out", eventStatus = 1 },
                new WebApiServer.Ticket { owner = Login.characterUuid, kind = 1, eventId = 3, name = "Club", eventStatus = 1 },
                new WebApiServer.Ticket { owner = "usr_other", kind = 0, eventId = 4, name = "Not mine" },
            });

            // Out of a room, the main scene opens the game menu on its ticket page, which lists ticket/bought_list's answer.
            Assert.True(EngineLoop.RunUntil(() => MainMenu.Instance?.GameMenu?.menuTicketIns?.isEndInitTicketList_ == true, 20), Diag());
            var page = MainMenu.Instance.GameMenu.menuTicketIns;
            Assert.True(page.gameObject.activeInHierarchy);
            Assert.Equal("Mika", WebApiServer.Accounts.Single(a => a.characterUuid == Login.characterUuid).name);
            Assert.Equal(new[] { "Concert", "Club" }, page.ticketContentInfo.gridScroll.GetComponent<ScrollRect>().content.Cast<Transform>().Select(t => t.name));
        }

        [Fact]
        public void ThumbnailsDownloadOnceForEveryImageAndAFailedOneLetsTheQueueGoOn()
        {
            StartApp();
            var thumbnails = ThumbnailManager.Instance;
            // The thumbnails outlive the scenes (and this process's earlier runs); the app cleans them when it goes back to the title.
            thumbnails.ThumbnailManageClean();
            thumbnails.SetRequestMax(1);
            var tex = new Texture2D(3, 2);
            string good = "wrld_" + Guid.NewGuid().ToString("N"), missing = "wrld_" + Guid.NewGuid().ToString("N");
            WebApiServer.AddThumbnail((int)ThumbnailManager.DownloadType.World, good, tex.EncodeToPNG());
            Image Cell() => new GameObject("cell").AddComponent<Image>();
            Image lost = Cell(), first = Cell(), second = Cell();

            // One request at a time: the missing one goes first, the good one waits behind it; each shows the loading image meanwhile.
            var loading = thumbnails.GetLoadingImage();
            Assert.True(thumbnails.StartRequest(ThumbnailManager.DownloadType.World, missing, lost));
            Assert.True(thumbnails.StartRequest(ThumbnailManager.DownloadType.World, good, first));
            Assert.True(thumbnails.StartRequest(ThumbnailManager.DownloadType.World, good, second));
            Assert.Same(loading, first.sprite);
            Assert.True(EngineLoop.RunUntil(() => first.sprite != loading && second.sprite != loading), Diag());

            Assert.Same(first.sprite, second.sprite);
            Assert.Equal((3, 2), (first.sprite.texture.width, first.sprite.texture.height));
            Assert.Same(loading, lost.sprite);
            Assert.False(thumbnails.IsExistThumbnailList(missing));
            Assert.Equal(new[] { missing, good }, WebApiServer.Received.Where(r => r.Api.StartsWith("thumbnail/download/")).Select(r => r.Api.Split('/').Last()));
        }

        [Fact]
        public void AnAvatarsBinaryDownloadsAsTheServerHoldsIt()
        {
            // a logged-in player's download of an avatar's binary by its code (binary/download): the download ends with the file as uploaded,
            // or with nothing for a code the server does not hold
            StartApp();
            Setup.LogInAFreshAccount();
            var robe = WebApiServer.Binaries["bin_robe"] = WebApiServer.SealedBundle("bin_robe", 1, "Robe.prefab.json", "{\"name\": \"Robe\", \"components\": [{\"type\": \"UnityEngine.Animator\"}, {\"type\": \"IW_AvatarParameter\"}]}");
            try
            {
                var download = AvatarBinaryDownloadManager.StartRequest(BinaryDownloadContainer.GetRequestData(1, (int)DeviceTypeManager.Instance.RequestDevice, "bin_robe", 1), null);
                Assert.True(EngineLoop.RunUntil(() => download.IsCompleted), Diag());
                Assert.Equal(robe.file, download.Result);

                // one the server does not hold (its answer a server error) gives no bytes
                var missing = AvatarBinaryDownloadManager.StartRequest(BinaryDownloadContainer.GetRequestData(1, (int)DeviceTypeManager.Instance.RequestDevice, "bin_none", 1), null);
                Assert.True(EngineLoop.RunUntil(() => missing.IsCompleted), Diag());
                Assert.Null(missing.Result);
            }
            finally { WebApiServer.Binaries.Remove("bin_robe"); }
        }

        [Fact]
        public void DirectMessagesAreSentListedPerConversationAndDeletedAndAnUnknownRecipientIsRefused()
        {
            UnityEngine.Object.Destroy(LogIn().gameObject);
            var peer = new WebApiServer.Account { characterId = 900 + WebApiServer.Accounts.Count, characterUuid = "usr_" + Guid.NewGuid(), accountToken = "peer", name = "peer" };
            WebApiServer.Accounts.Add(peer);
            var dm = DirectMessage.Instance;

            DirectMessageListDat list = null;
            dm.Send(peer.characterUuid, "hello", sent => dm.MessageList(peer.characterUuid, l => list = l));
            Assert.True(EngineLoop.RunUntil(() => list != null), Diag());
            var message = Assert.Single(list.directMassageList);
            Assert.Equal(("hello", true, 1), (message.directMessageText, message.isMyMessage, message.status));

            DirectMessageUserListDat sessions = null;
            dm.SessionList(s => sessions = s);
            Assert.True(EngineLoop.RunUntil(() => sessions != null));
            Assert.Equal(peer.characterUuid, Assert.Single(sessions.sessionList).sessionUser.characterUuid);

            list = null;
            dm.Delete(peer.characterUuid, message.dataDirectMessageId, deleted => dm.MessageList(peer.characterUuid, l => list = l));
            Assert.True(EngineLoop.RunUntil(() => list != null));
            Assert.Empty(list.directMassageList);

            // A recipient the server does not know: its answer is shown, nothing is stored.
            dm.Send("usr_nobody", "lost", sent => Assert.Fail("sent"));
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ErrorPopup>() != null), Diag());
            Assert.Equal("no such user", UnityEngine.Object.FindObjectOfType<ErrorPopup>().transform.Find("bg1/Body").GetComponent<Text>().text);
        }

        [Fact]
        public void AMasterTheServerListsButCannotServeShowsTheErrorAndIsNotSaved()
        {
            WebApiServer.AddMaster("mst_color", 1, new byte[16]);
            WebApiServer.Handlers.TryRemove("master_data/download/mst_color.db", out _);
            using var listed = Listed("mst_color");
            var main = LogIn();
            var masters = MasterDataManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => Pending(masters) != null), Diag());
            UnityEngine.Object.Destroy(main.gameObject);

            bool done = false;
            masters.Init(ApplicationLanguage.Instance.Language);
            masters.StartCoroutine(Then(masters.DownloadMasters(), () => done = true));
            Assert.True(EngineLoop.RunUntil(() => done), Diag());

            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ErrorPopup>());
            Assert.False(File.Exists(masters.MasterDataDir + "mst_color.db"));
            Assert.False(masters.IsFailed);
        }

        /// <summary>Takes the master off the server's list when the test ends (the list lives for the run).</summary>
        static IDisposable Listed(string name) => new Unlist(name);

        sealed class Unlist : IDisposable
        {
            readonly string name;
            public Unlist(string name) { this.name = name; }
            public void Dispose()
            {
                WebApiServer.Masters.Remove(name);
                WebApiServer.Handlers.TryRemove("master_data/download/" + name + ".db", out _);
            }
        }

        /// <summary>The masters DownloadCheck found to download; null until it has run (the manager has no null check).</summary>
        static int? Pending(MasterDataManager masters)
        {
            try { return masters.GetNeedUpdateVersionsCount(); } catch (NullReferenceException) { return null; }
        }

        static IEnumerator Then(IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }
    }
}
