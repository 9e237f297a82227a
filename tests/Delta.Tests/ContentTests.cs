using System;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.EditMode;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using Delta.VtClient.Gimmick;
using IwSdk.Component.Area;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The shared content of a room's world gimmicks, through the main scene's own screens: the room's owner in a world
    /// its creator filled with gimmicks (a sealed world bundle the web API stand-in serves, named by the room).
    /// </summary>
    [Collection("engine")]
    public class ContentTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();
        WebApiServer.Room room;

        public ContentTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
        }

        public void Dispose()
        {
            WebApiServer.Rooms.Remove(room);
            WebApiServer.GimmickVoiceChatAreas.Clear();
            WebApiServer.GimmickContents.Clear();
            WebApiServer.PdfShares.Clear();
            WebApiServer.CameraShares.Clear();
            WebApiServer.Tickets.Clear();
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid == "usr_mika" || a.characterUuid == "usr_aki");
            WebCamTexture.devices = null;
            RoomManager.Reset();
            Application.platform = RuntimePlatform.LinuxPlayer;
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            AppConfig.VoiceChatEnabled = false;
            VoiceServer.Stop();
            run.Dispose();
        }

        static readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
        static ContentTests() { Application.logMessageReceived += (m, st, t) => { if (t != LogType.Log) lock (log) log.Add(t + ": " + m); }; }
        static string Diag() { lock (log) return "calls: " + string.Join(",", WebApiServer.Received.Select(r => r.Api)) + "\n" + string.Join("\n", log.Distinct().TakeLast(20)) + "\n" + string.Join("\n", EngineLoop.Errors.Select(e => e.ToString()).Distinct().Take(4)); }

        /// <summary>A world (its code) whose scene holds the given root objects beside its World root (as its scene's roots are written).</summary>
        static string World(string roots)
        {
            string code = "bin_" + Guid.NewGuid().ToString("N");
            WebApiServer.Binaries[code] = WebApiServer.SealedBundle(code, 0, "Gimmicks.unity",
                "[{\"name\": \"World\", \"components\": [{\"type\": \"IW_World\"}, {\"type\": \"IW_WorldParameter\"}]}, " + roots + "]");
            return code;
        }

        /// <summary>
        /// Logs in through the title, then enters, through the worlds page, a room of the player's own (room/info names its
        /// creator) whose world holds the given root objects; logged in, before the worlds page, runs <paramref name="loggedIn"/>.
        /// </summary>
        internal static void EnterOwnRoom(string roots, out WebApiServer.Room room, Action loggedIn = null)
        {
            string code = World(roots);
            WebApiTests.LogIn();
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupTutrial t && t.phase == PopupBase.Phase.View, 30), Diag());
            UiListTests.Click(PopupManager.Instance.GetPopup().transform.Find("Close"));
            var (me, uuid) = (WebApiServer.Accounts.Last(), "room_" + Guid.NewGuid());
            room = new WebApiServer.Room { roomId = 40, roomUuid = uuid, roomName = "Hall", binaryCode = code, ownerUuid = me.characterUuid, ownerName = me.name };
            WebApiServer.Rooms.Add(room);
            loggedIn?.Invoke();
            EnterTheHall(uuid);
        }

        /// <summary>The room "Hall" (its uuid given) entered from the worlds page: tapped, its detail's Go pressed and confirmed.</summary>
        static void EnterTheHall(string uuid)
        {
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Room);
            var menu = UnityEngine.Object.FindObjectOfType<MenuWorlds>();
            Assert.True(EngineLoop.RunUntil(() => menu.GetComponentsInChildren<NodeRoom>().Any(c => c.transform.Find("Name").GetComponent<Text>().text == "Hall")), Diag());
            UiListTests.Click(menu.GetComponentsInChildren<NodeRoom>().Single(c => c.transform.Find("Name").GetComponent<Text>().text == "Hall").transform);
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is WorldDetail d && d.phase == PopupBase.Phase.View, 5), Diag());
            UiListTests.Click(PopupManager.Instance.GetPopup().transform.Find("Go"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Diag());
            ((Common2ButtonPopup)PopupManager.Instance.GetPopup()).Event1();
            Assert.True(EngineLoop.RunUntil(() => RoomTests.InRoom(uuid), 30), Diag());
        }

        void EnterOwnRoom(string roots) => EnterOwnRoom(roots, out room);

        /// <summary>As EnterOwnRoom, for an event: a ticket build's user (Mika) enters the room, which Mika made, through the held ticket's area.</summary>
        void EnterOwnEventRoom(string roots)
        {
            room = new WebApiServer.Room { roomId = 40, roomUuid = "room_" + Guid.NewGuid(), roomName = "Hall", binaryCode = World(roots), eventId = 5, ownerUuid = "usr_mika", ownerName = "Mika" };
            WebApiServer.Rooms.Add(room);
            var ticket = new WebApiServer.Ticket { eventId = 5, name = "Expo", panelBitrate = 3000 };   // the bitrate a shared camera casts at
            ticket.areas.Add(new WebApiServer.Area { roomUuid = room.roomUuid, name = "Hall", avatars = { WebApiServer.PlainAvatarCode } });
            RoomTests.EnterArea(RoomTests.TicketPage(ticket), room.roomUuid);
            // The world's tutorial, which covers the screen, closed.
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupTutrial t && t.phase == PopupBase.Phase.View, 10), Diag());
            UiListTests.Click(PopupManager.Instance.GetPopup().transform.Find("Close"));
        }

        [Fact]
        public void TheOwnerSeesTheGimmickEditButtonAndMarkAndSwitchesAVoiceAreaOff()
        {
            EnterOwnRoom("{\"name\": \"Quiet\", \"components\": [{\"type\": \"UnityEngine.BoxCollider\"}, {\"type\": \"IwSdk.Component.Area.IW_NotSpeakerArea\"}]}");
            var bottom = MainMenu.Instance.Bottom.transform;
            Assert.True(EngineLoop.RunUntil(() => bottom.Find("GimmickEdit").gameObject.activeInHierarchy, 10), Diag());

            // The edit button shows the mark and the edit menu; its voice area list names the world's area, checked (on).
            UiAccountTests.Click(bottom.Find("GimmickEdit"));
            var mark = MainMenu.Instance.transform.Find("VoiceChatInfoManager/GimmickEditMark");
            Assert.True(mark.gameObject.activeSelf && mark.Find("Icon").gameObject.activeSelf);
            var edit = EditModeManager.Instance.getEditUI.transform;
            Assert.True(edit.gameObject.activeInHierarchy);
            UiAccountTests.Click(edit.Find("NotSpeakerAreaEditOn"));
            var element = edit.Find("NotSpeakerAreaEdit/Content").GetComponentInChildren<NotSpeakerAreaElement>();
            Assert.Equal("Quiet", element.transform.Find("Area/Name").GetComponent<Text>().text);
            Assert.True(element.getCheckMarkObjActive);

            // Unchecked and sent: the server keeps it off and tells the room, whose area goes off.
            UiAccountTests.Click(element.transform.Find("CheckBox"));
            UiAccountTests.Click(edit.Find("SendApplication"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Diag());
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            var area = UnityEngine.Object.FindObjectsOfType<IW_NotSpeakerArea>(true).Single();
            Assert.True(EngineLoop.RunUntil(() => !area.gameObject.activeSelf, 10), Diag());
            var kept = Assert.Single(WebApiServer.GimmickVoiceChatAreas);
            Assert.Equal(("Quiet", 0, 40), (kept.gimmickName, kept.isEnable, kept.roomId));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk, 5), Diag());
        }

        /// <summary>The world's ground (deep: a player sunk in it while the world loaded stands on it).</summary>
        const string Ground = "{\"name\": \"Ground\", \"components\": [{\"type\": \"UnityEngine.Transform\", \"fields\": {\"lp\": {\"x\": 0, \"y\": -10, \"z\": 0}}}, " +
            "{\"type\": \"UnityEngine.BoxCollider\", \"fields\": {\"size\": {\"x\": 100, \"y\": 20, \"z\": 100}}}]}";

        /// <summary>A thumbnail gimmick the world's creator placed 5 m ahead of the spawn, to be tapped (its content set by the room), and the ground.</summary>
        const string Board = Ground + ", " +
            "{\"name\": \"Board\", \"components\": [{\"type\": \"UnityEngine.Transform\", \"fields\": {\"lp\": {\"x\": 0, \"y\": 1, \"z\": 5}}}, " +
            "{\"type\": \"UnityEngine.BoxCollider\", \"fields\": {\"size\": {\"x\": 40, \"y\": 40, \"z\": 0.2}}}, {\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_Thumbnail\", " +
            "\"fields\": {\"gimmickName_\": \"board\", \"distance\": 10, \"gimmickTrigger_\": [\"./Trigger\"]}}], \"children\": [{\"name\": \"Trigger\", \"components\": [{\"type\": " +
            "\"IwSdk.Component.Gimmick.Trigger.IW_GimmickTrigger_OnInteract\", \"fields\": {\"trigger_\": 1, \"action_\": [\"./Trigger/Action\"]}}], \"children\": [{\"name\": \"Action\", " +
            "\"components\": [{\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify\", \"fields\": {\"notifyType_\": 10}}]}]}]}";

        [Fact]
        public void TheHudsJumpButtonMakesThePlayerJumpOffTheWorldsGround()
        {
            EnterOwnRoom(Ground);
            var player = Delta.Device.MoveManager.Instance.AvatarPosTransform;
            Assert.True(EngineLoop.RunUntil(() => Delta.Device.MoveManager.Instance.GetAvatarIsGround(), 5), Diag());
            var ground = player.position.y;

            UiAccountTests.Click(MainMenu.Instance.Bottom.transform.Find("Jump"));
            Assert.True(Delta.Device.MoveManager.Instance.IsJumping, Diag());
            EngineLoop.RunFrames(3);
            Assert.True(player.position.y > ground + 0.1f, player.position.y + " from " + ground);
        }

        /// <summary>
        /// A left click ahead at the screen's centre, as the PC rig reads the mouse;
        /// a press over no menu clears the event system's selection first, as its input module does. It waits out the
        /// menus' button cooldown first, as a user's next press would.
        /// </summary>
        static void TapAhead()
        {
            Assert.True(EngineLoop.RunUntil(() => UiButtonManager.Instance.disableTimer <= 0f, 5));
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.Tick();
            Input.SetKey(KeyCode.Mouse0, false);
            EngineLoop.Tick();
        }

        [Fact]
        public void TheOwnerSetsAWebPageOnAThumbnailWhichTheRoomAndTheListThenHold()
        {
            Application.platform = RuntimePlatform.WindowsPlayer;   // a Windows desktop, where a chosen image is sized for upload
            EnterOwnRoom(Board);
            var bottom = MainMenu.Instance.Bottom.transform;
            Assert.True(EngineLoop.RunUntil(() => bottom.Find("GimmickEdit").gameObject.activeInHierarchy, 10), Diag());
            UiAccountTests.Click(bottom.Find("GimmickEdit"));

            // In edit mode a tap on the thumbnail asks the server's leave (the owner has it) and opens its settings.
            var popup = OpenSettings("Toggle_Webview", "news.png", new Texture2D(4, 3).EncodeToPNG());
            Assert.Equal("board", WebApiServer.Received.Last(r => r.Api == "gimmick_content/permission")["gimmick_name"]);
            Assert.True(popup.Find("Parent/Webview").gameObject.activeSelf);
            popup.Find("Parent/Webview/Url").GetComponent<InputField>().text = "https://example.com/news";

            // Applied and confirmed: the server keeps the page and its image and tells the room, whose thumbnail now opens it.
            UiAccountTests.Click(popup.Find("Parent/Apply"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Diag());
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => IW_BridgeGimmick.instance.GetTargetThumbnailLocalNotify("board")?.GetWebViewURL() == "https://example.com/news", 10), Diag());
            // The room's content list, which the message had the client ask again, answers it too.
            Assert.True(EngineLoop.RunUntil(() => ShareContentManager.Instance.gimmickContentListResponseCache?.__dat?.gimmickWebview?.SingleOrDefault()?.gimmickWebviewContentList[0].path == "https://example.com/news", 10), Diag());
            var kept = Assert.Single(WebApiServer.GimmickContents);
            Assert.Equal((4, "board", "https://example.com/news", "news.png"), (kept.gimmickType, kept.gimmickName, kept.path, kept.thumbnailFileName));
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api == "res/gimmick_content/download/thumbnail/1/" + kept.thumbnailPath.Split('?')[0]), 10), Diag());
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk, 5), Diag());
        }

        [Fact]
        public void TheOwnersApplyOfAPageWithoutItsSchemeShowsTheErrorNoticeWhoseOkReturnsToTheSettings()
        {
            Application.platform = RuntimePlatform.WindowsPlayer;
            EnterOwnRoom(Board);
            var bottom = MainMenu.Instance.Bottom.transform;
            Assert.True(EngineLoop.RunUntil(() => bottom.Find("GimmickEdit").gameObject.activeInHierarchy, 10), Diag());
            UiAccountTests.Click(bottom.Find("GimmickEdit"));
            var popup = OpenSettings("Toggle_Webview", "news.png", new Texture2D(4, 3).EncodeToPNG());
            popup.Find("Parent/Webview/Url").GetComponent<InputField>().text = "www.example.org/menu";

            // Applied: the error notice shows its text; its OK goes back to the settings; nothing was uploaded.
            UiAccountTests.Click(popup.Find("Parent/Apply"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk o && o.phase == PopupBase.Phase.View && o.gameObject.activeInHierarchy, 5), Diag());
            var notice = PopupManager.Instance.GetPopup().transform;
            Assert.Contains(notice.GetComponentsInChildren<Text>(), t => t.text == Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup7_1"));
            Assert.Equal(Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup9_1"), popup.Find("Parent/Webview/Error/Text").GetComponent<Text>().text);
            Assert.True(popup.Find("Parent/Webview/Error").gameObject.activeSelf);
            UiAccountTests.Click(notice.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is GimmickSettingPopup p && p.phase == PopupBase.Phase.View && p.gameObject.activeInHierarchy, 5), Diag());
            Assert.Empty(WebApiServer.GimmickContents);
            Assert.DoesNotContain(WebApiServer.Received, r => r.Api == "gimmick_content/upload");
        }

        /// <summary>In edit mode, the thumbnail tapped: its settings opened (the server's leave asked), a type picked and a file given.</summary>
        static Transform OpenSettings(string type, string file, byte[] bytes)
        {
            TapAhead();
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is GimmickSettingPopup p && p.phase == PopupBase.Phase.View, 10), Diag());
            var popup = PopupManager.Instance.GetPopup().transform;
            UiAccountTests.Click(popup.Find("Parent/Types/" + type));
            string path = System.IO.Path.Combine(Application.persistentDataPath, file);
            System.IO.File.WriteAllBytes(path, bytes);
            SFB.StandaloneFileBrowser.Answer = new[] { path };
            UiAccountTests.Click(popup.Find(type == "Toggle_PdfSync" ? "Parent/Pdf/Select" : "Parent/Thumbnail/Select"));
            SFB.StandaloneFileBrowser.Answer = new string[0];
            return popup;
        }

        /// <summary>The settings applied and confirmed, until the upload's completion notice shows.</summary>
        static void Apply(Transform settings)
        {
            UiAccountTests.Click(settings.Find("Parent/Apply"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Diag());
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk o && o.phase == PopupBase.Phase.View, 10), Diag());
        }

        [Fact]
        public void TheOwnerSetsASyncedPdfOnAThumbnailWithItsFirstPageAsItsImage()
        {
            Application.platform = RuntimePlatform.WindowsPlayer;
            EnterOwnRoom(Board + ", {\"name\": \"IW_StaticObject\", \"components\": [{\"type\": \"IwSdk.Component.Gimmick.World.IW_PDFBank\"}]}");   // and the world's PDF bank
            var bottom = MainMenu.Instance.Bottom.transform;
            Assert.True(EngineLoop.RunUntil(() => bottom.Find("GimmickEdit").gameObject.activeInHierarchy, 10), Diag());
            UiAccountTests.Click(bottom.Find("GimmickEdit"));
            var popup = OpenSettings("Toggle_PdfSync", "talk.pdf", UiShareTests.Pdf(3));
            // The chosen file's line names it (its size under the limit, its hidden error's text set first).
            Assert.Equal(string.Format(Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1"), "talk.pdf"), popup.Find("Parent/Pdf/FileText").GetComponent<Text>().text);
            Apply(popup);
            var kept = Assert.Single(WebApiServer.GimmickContents);
            Assert.Equal((1, true, "talk.pdf", "talk.png"), (kept.gimmickType, kept.isPdfSync, kept.fileName, kept.thumbnailFileName));
            // The room, told, fetches its image (the PDF's first page the client rendered).
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api.StartsWith("res/gimmick_content/download/thumbnail/1/")), 10), Diag());
        }

        /// <summary>EnterOwnRoom, the world's creator having built a 3-page PDF (each page 100 wider than the one before) into its PDF bank and placed its display, opened full screen on a tap, 5 m ahead.</summary>
        void EnterOwnRoomWithAPdf(Action loggedIn = null)
        {
            string assets = System.IO.Path.Combine(Application.persistentDataPath, "WorldAssets");
            System.IO.Directory.CreateDirectory(assets);
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(assets, "ContentTestsTalk.bytes"), UiShareTests.Pdf(3, 100));
            Resources.Roots.Add(assets);
            try
            {
                EnterOwnRoom(Board.Substring(0, Board.IndexOf("{\"name\": \"Board\"")) + "{\"name\": \"Doc\", \"components\": [{\"type\": \"UnityEngine.Transform\", \"fields\": {\"lp\": {\"x\": 0, \"y\": 1, \"z\": 5}}}, " +
                    "{\"type\": \"UnityEngine.BoxCollider\", \"fields\": {\"size\": {\"x\": 40, \"y\": 40, \"z\": 0.2}}}, {\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_PDFDisplay\", \"fields\": {\"gimmickName_\": \"doc\", " +
                    "\"bankIndex_\": [0], \"gimmickTrigger_\": [\"./Trigger\"]}}], \"children\": [{\"name\": \"Trigger\", \"components\": [{\"type\": \"IwSdk.Component.Gimmick.Trigger.IW_GimmickTrigger_OnInteract\", " +
                    "\"fields\": {\"trigger_\": 1, \"action_\": [\"./Trigger/Action\"]}}], \"children\": [{\"name\": \"Action\", \"components\": [{\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_PDFFullScreenView\", " +
                    "\"fields\": {\"pdfDisplay_\": \"./\"}}]}]}]}, {\"name\": \"IW_StaticObject\", \"components\": [{\"type\": \"IwSdk.Component.Gimmick.World.IW_PDFBank\", \"fields\": {\"PDFList_\": [{\"fileName_\": \"talk.pdf\", \"path_\": \"\", \"buff_\": \"ContentTestsTalk\"}]}}]}", out room, loggedIn);
            }
            finally { Resources.Roots.Remove(assets); }
        }

        [Fact]
        public void TheOwnerSharesTheWorldsPdfAndTheRoomGetsThePageTurned()
        {
            EnterOwnRoomWithAPdf();
            using var peer = new NetTests.Peer(WorldServer.Port, 901, 40);

            // The owner taps it (the first tap reads the bank's document, the next opens it): the viewer opens with the host's share button.
            TapAhead();
            EngineLoop.RunFrames(2);
            TapAhead();
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ShareContentPopup p && p.phase == PopupBase.Phase.View, 10), Diag());
            var viewer = PopupManager.Instance.GetPopup().transform.Find("Pdf");
            Assert.Equal("3", viewer.Find("Menu/MaxPage").GetComponent<Text>().text);
            Assert.True(viewer.Find("Menu/ShareStart").gameObject.activeSelf);

            // Shared, confirmed: the server holds the room's one share, and the viewer shows it shared.
            UiAccountTests.Click(viewer.Find("Menu/ShareStart"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Diag());
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.PdfShares.Count == 1, 5), Diag());
            var share = Assert.Single(WebApiServer.PdfShares);
            Assert.Equal((40, "doc", UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, 2), (share.roomId, share.gimmickName, share.hostUuid, share.shareType));

            // The page turned: the room gets the share on page 2 (index 1), which another player's viewer follows.
            UiAccountTests.Click(viewer.Find("Menu/Next"));
            Assert.Equal("2", viewer.Find("Menu/CurPage").GetComponent<Text>().text);
            int page = -1;
            for (int i = 0; i < 300 && page != 1; i++)
            {
                var u = peer.Next(3);
                u.ReadUInt64();
                if (u.ReadUInt16() != 984) continue;
                var data = u.ReadBytes(u.ReadInt32());
                page = BitConverter.ToInt32(data, 64 + 4 + BitConverter.ToInt32(data, 64) + 4);
            }
            Assert.Equal(1, page);
        }

        [Fact]
        public void AnotherPlayersPdfShareOpensThePlayersViewerWithoutATapAndTurnsItToEachPageSent()
        {
            // Aki, in the room before the player, stands near; the player has not tapped the document.
            NetTests.Peer peer = null;
            EnterOwnRoomWithAPdf(() => peer = new NetTests.Peer(WorldServer.Port, 901, 40));
            using var _ = peer;
            string me = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, aki = "usr_" + Guid.NewGuid();
            WorldPlayersTests.Stand(peer, WorldPlayersTests.OtherAvatar(peer, out ushort offset, me), offset, aki, 2f, me);
            Assert.True(EngineLoop.RunUntil(() => OtherAvatarManager.Instance.GetAvatarObject(aki) != null, 10), Diag());

            // Aki's client shares the document on its page 1 and turns to pages 2, 3 and 2, each as the host's broadcast sends it (the
            // host, the display's name (its length as the app sends it: its bytes and 20), its bank, page, scale, image and pointer
            // places, not a late join): the player's viewer opens and shows each page and its number. (The bank's pages are told apart by their widths,
            // each page 100 wider than the one before: its image is as wide.)
            foreach (int page in new[] { 0, 1, 2, 1 })
            {
                var share = new byte[64 + 4 + 23 + 4 * 7 + 2];
                MrsGen.set_str(share, 0, aki, 64);
                MrsGen.set_i32(share, 64, 23);
                MrsGen.set_str(share, 68, "doc", 23);
                MrsGen.set_i32(share, 95, page);
                MrsGen.set_f32(share, 99, 1f);
                peer.Send(9, peer.EntityId, (ushort)MunObjSync.NearcastType.SHAREPDFCONTENTS_START_BROADCAST, 0f, (byte)0, share);
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ShareContentPopup p && p.phase == PopupBase.Phase.View, 10), Diag());
                var viewer = PopupManager.Instance.GetPopup().transform.Find("Pdf");
                Assert.True(EngineLoop.RunUntil(() => viewer.Find("Screen").GetComponent<Image>().sprite.rect.width == (200 + 100 * page) * 1024 / 100, 10), Diag());
                Assert.Equal((page + 1).ToString(), viewer.Find("Menu/CurPage").GetComponent<Text>().text);
            }
        }

        [Fact]
        public void TheOwnerSharesTheAttachedCameraOnAThumbnailWhichThePlayerInRangeIsToldToShowThereUntilItsStop()
        {
            // An event's room (the share's loudspeaker notice goes to the room's log, kept for the event's area), the owner's own.
            // The board and the player stand in the world's loudspeaker area (a shared camera plays on monitors in such an area);
            // another player stands there too.
            Setup.StartTheVoiceServer();   // the room's voice relay, as the app's start has it
            AppConfig.VoiceChatEnabled = true;
            EnterOwnEventRoom(Board + ", {\"name\": \"Hall\", \"components\": [{\"type\": \"UnityEngine.Transform\", \"fields\": {\"ls\": {\"x\": 40, \"y\": 1000, \"z\": 40}}}, " +
                "{\"type\": \"UnityEngine.BoxCollider\", \"fields\": {\"isTrigger\": true}}, {\"type\": \"UnityEngine.MeshRenderer\"}, {\"type\": \"IwSdk.Component.Area.IW_LoudSpeakerArea\", \"fields\": {\"id_\": 1, \"name_\": \"Hall\"}}]}");
            using var peer = new NetTests.Peer(WorldServer.Port, 901, 40);
            Application.platform = RuntimePlatform.WindowsPlayer;   // a Windows desktop, where a chosen image is sized for upload
            var bottom = MainMenu.Instance.Bottom.transform;
            Assert.True(EngineLoop.RunUntil(() => bottom.Find("GimmickEdit").gameObject.activeInHierarchy, 10), Diag());
            UiAccountTests.Click(bottom.Find("GimmickEdit"));
            var settings = OpenSettings("Toggle_ShareCamera", "cam.png", new Texture2D(4, 3).EncodeToPNG());
            settings.Find("Parent/ShareCamera/Range").GetComponent<InputField>().text = "20";
            Apply(settings);
            // Its OK goes back to the settings, their Reset now on; closed, and edit mode left.
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is GimmickSettingPopup p && p.phase == PopupBase.Phase.View, 5), Diag());
            Assert.True(settings.Find("Parent/Reset").GetComponent<Button>().interactable);
            UiAccountTests.Click(settings.Find("Parent/Close"));
            Assert.Equal(7, Assert.Single(WebApiServer.GimmickContents).gimmickType);
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ShareCameraPlayerMenu>(true) != null && !PopupManager.Instance.GetPopup(), 10), Diag());
            UiAccountTests.Click(EditModeManager.Instance.getEditUI.transform.Find("GimmickEdit"));   // the edit menu's own edit button leaves edit mode
            Assert.False(ShareContentManager.Instance.isGimmickEditMode);

            // Out of edit mode, with a camera attached, a tap on the monitor (none shares on it: the server's status) offers the
            // live camera, whose setup shows the camera's picture and enables its OK.
            WebCamTexture.devices = new[] { new WebCamDevice { name = "Desk camera" } };
            TapAhead();
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is SelectShareContentPopup s && s.phase == PopupBase.Phase.View, 20), Diag());
            Assert.Equal("board", WebApiServer.Received.Last(r => r.Api == "gimmick_content/share_camera/status")["gimmick_name"]);
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is SetupShareCameraPopup s && s.phase == PopupBase.Phase.View && s.transform.Find("Button1").GetComponent<Button>().interactable, 10), Diag());
            Assert.Equal(new[] { "Desk camera" }, PopupManager.Instance.GetPopup().transform.Find("Devices").GetComponent<Dropdown>().options.Select(o => o.text));
            Assert.Equal("1280x720", PopupManager.Instance.GetPopup().transform.Find("ImageSize/Text").GetComponent<Text>().text);

            // Its OK shares it: the server holds the share (which a status asks), the owner's monitor shows the camera, and the
            // player in range is told to show the owner's camera, at its size, on the board.
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.CameraShares.Count == 1, 10), Diag());
            var share = WebApiServer.CameraShares[0];
            Assert.Equal((40, "board", "usr_mika", 1280, 720, 2), (share.roomId, share.gimmickName, share.hostUuid, share.resolutionWidth, share.resolutionHeight, share.sourceType));
            var board = GameObject.Find("Board");
            Assert.True(EngineLoop.RunUntil(() => ImageDistribution.ImageDistributionServiceManager.Instance.IsShareWebCamSenderEnabled(board), 10), Diag());
            Assert.Equal(("usr_mika", "board", 1280, 720, 2), Told(peer, 993));
            // The owner casts the camera's frames (at the event's panel bitrate) in the share's relay room, which a player in range
            // joins to see it.
            Assert.True(EngineLoop.RunUntil(() => VoiceServer.Joined.Any(u => u.appStrId == "usr_mika" && u.room.Contains("-WebCameraForShare+")), 10), Diag());
            Assert.True(EngineLoop.RunUntil(() => ImageDistribution.ImageDistributionManager.Instance.castController.castCounter > 0, 10), Diag());

            // A tap on the monitor now opens its player menu, whose stop (confirmed) ends the share: the server drops it and the
            // player in range is told.
            TapAhead();
            var menu = board.GetComponentInChildren<ShareCameraPlayerMenu>(true).transform;
            Assert.True(EngineLoop.RunUntil(() => menu.Find("Menu").gameObject.activeSelf, 10), Diag());
            UiAccountTests.Click(menu.Find("Menu/Stop"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Diag());
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.CameraShares.Count == 0, 10), Diag());
            Assert.Equal("usr_mika", Told(peer, 994).Item1);
            Assert.False(ImageDistribution.ImageDistributionServiceManager.Instance.IsShareWebCamEnabled(board));
        }

        [Fact]
        public void AScreenSharedOnTheShareCameraBoardPlaysInItsRangeAndStopsWhenThePlayerWalksOut()
        {
            EnterOwnRoom(Board);
            IW_BridgeGimmick.instance.SetThumbnailShareCameraAction("board", 20, 500, true);   // the board a share camera with a 20 m range, as the room's content sets it

            // Another user shares a screen on the board; the player, in its range, receives it.
            WebApiServer.CameraShares.Add(new WebApiServer.CameraShare { roomId = 40, gimmickName = "board", hostUuid = "usr_aki", resolutionWidth = 64, resolutionHeight = 36, sourceType = 3 });
            var board = GameObject.Find("Board");
            var sharing = ImageDistribution.ImageDistributionServiceManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => sharing.IsShareMonitorScreenReceiverEnabled(board), 10), Diag());

            // Walked out of the range, the player stops receiving it.
            Delta.Device.MoveManager.Instance.AvatarPosTransform.position = new Vector3(0, 0, 60);
            Assert.True(EngineLoop.RunUntil(() => !sharing.IsShareMonitorScreenReceiverEnabled(board), 10), Diag());
        }

        /// <summary>The next share camera message (play 993, stop 994) the room relays to the peer: its sharer, monitor and, for a play, its size and source.</summary>
        static (string, string, int, int, int) Told(NetTests.Peer peer, ushort type)
        {
            for (int i = 0; i < 300; i++)
            {
                var u = peer.Next(3);
                u.ReadUInt64();
                if (u.ReadUInt16() != type) continue;
                var data = u.ReadBytes(u.ReadInt32());
                string Str(int at) => System.Text.Encoding.UTF8.GetString(data, at + 4, BitConverter.ToInt32(data, at));   // as its count and its bytes
                int len = BitConverter.ToInt32(data, 130);
                string name = Str(134);
                return type == 993 ? (Str(66), name, BitConverter.ToInt32(data, 134 + len), BitConverter.ToInt32(data, 138 + len), BitConverter.ToInt32(data, 146 + len)) : (Str(66), name, 0, 0, BitConverter.ToInt32(data, 134 + len));
            }
            return default;
        }

        [Fact]
        public void TheOwnerSetsAMovieOnAThumbnailWithItsPlayRangeAndTheRoomListsItsMonitorForThePlayerMenu()
        {
            Application.platform = RuntimePlatform.WindowsPlayer;
            EnterOwnRoom(Board.Replace("{\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_Thumbnail\"", "{\"type\": \"UnityEngine.MeshRenderer\"}, {\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_Thumbnail\""));
            var bottom = MainMenu.Instance.Bottom.transform;
            Assert.True(EngineLoop.RunUntil(() => bottom.Find("GimmickEdit").gameObject.activeInHierarchy, 10), Diag());
            UiAccountTests.Click(bottom.Find("GimmickEdit"));
            var settings = OpenSettings("Toggle_MovieOnDemandLocal", "movie.png", new Texture2D(4, 3).EncodeToPNG());
            settings.Find("Parent/OnDemandNoSync/Url").GetComponent<InputField>().text = "https://example.com/talk.mp4";
            settings.Find("Parent/OnDemandNoSync/Circle/Range").GetComponent<InputField>().text = "20";

            // Its range check shows the play range around the board, and returns.
            UiAccountTests.Click(settings.Find("Parent/OnDemandNoSync/Circle/Check"));
            var range = UnityEngine.Object.FindObjectOfType<PlayVideoRange>();
            Assert.NotNull(range);
            Assert.Equal((0f, 5f), (range.transform.position.x, range.transform.position.z));
            UiAccountTests.Click(settings.Find("Return"));

            Apply(settings);
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is GimmickSettingPopup p && p.phase == PopupBase.Phase.View, 5), Diag());
            UiAccountTests.Click(settings.Find("Parent/Close"));
            var kept = Assert.Single(WebApiServer.GimmickContents);
            Assert.Equal((2, "https://example.com/talk.mp4", 20f), (kept.gimmickType, kept.path, kept.playMovieRange));

            // The room, told, makes the board a video monitor with its player menu and screen, and lists the room's video monitors
            // again: the board's (the upload made it) plays the movie on that screen.
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<WebVideoPlayerMenu>(true) != null && UnityEngine.Object.FindObjectOfType<WebVideoScreen>(true) != null && !PopupManager.Instance.GetPopup(), 10), Diag());
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.GetUMP_EX("board") != null, 10), Diag());
            var monitor = VideoSelector.GetUMP_EX("board");
            Assert.Equal(("https://example.com/talk.mp4", true), (monitor.Path, monitor.OnDemand));
            Assert.Same(UnityEngine.Object.FindObjectOfType<WebVideoScreen>(true).gameObject, monitor.screen.gameObject);
            UiAccountTests.Click(EditModeManager.Instance.getEditUI.transform.Find("GimmickEdit"));

            // Out of edit mode a tap opens the board's player menu, its Play offered, which plays on the board's monitor. (It plays
            // once the player's range check has seen the player at the board.)
            TapAhead();
            var menu = UnityEngine.Object.FindObjectOfType<WebVideoPlayerMenu>(true).transform;
            Assert.True(EngineLoop.RunUntil(() => menu.Find("Menu").gameObject.activeSelf, 10), Diag());
            Assert.True(menu.Find("Menu/Play").gameObject.activeSelf && !menu.Find("Menu/Pause").gameObject.activeSelf);
            UiAccountTests.Click(menu.Find("Menu/Play"));
            EngineLoop.RunFrames(5);
            lock (log) Assert.DoesNotContain(log, l => l.Contains("KeyNotFoundException"));
        }

        /// <summary>The room owner's own web API call setting a thumbnail's content (gimmick_content/upload, multipart, as the owner's client sends it).</summary>
        static void UploadAs(WebApiServer.Account owner, params (string name, string value)[] fields)
        {
            var form = new System.Net.Http.MultipartFormDataContent();
            foreach (var (name, value) in fields.Concat(new[] { ("character_uuid", owner.characterUuid), ("account_token", owner.accountToken), ("room_id", "40"), ("gimmick_name", "board") }))
                if (name.EndsWith("_file")) form.Add(new System.Net.Http.ByteArrayContent(UiShareTests.Pdf(3)), "\"" + name + "\"", "\"" + value + "\"");
                else form.Add(new System.Net.Http.StringContent(value), "\"" + name + "\"");
            new System.Net.Http.HttpClient().PostAsync(WebApiServer.BaseUrl + "gimmick_content/upload", form).Result.EnsureSuccessStatusCode();
        }

        [Fact]
        public void AnotherPlayersThumbnailOpensThePdfItsOwnerSetBeforeAndTheMovieItsOwnerSetsWhileThere()
        {
            // Aki's room (its world with a PDF bank): Aki set a PDF on the board before the player comes in.
            Application.platform = RuntimePlatform.WindowsPlayer;
            var aki = new WebApiServer.Account { characterId = 90, characterUuid = "usr_aki", accountToken = "aki", name = "Aki" };
            WebApiServer.Accounts.Add(aki);
            EnterOwnRoom(Board.Replace("{\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_Thumbnail\"", "{\"type\": \"UnityEngine.MeshRenderer\"}, {\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_Thumbnail\"") +
                ", {\"name\": \"IW_StaticObject\", \"components\": [{\"type\": \"IwSdk.Component.Gimmick.World.IW_PDFBank\"}]}", out room, () =>
            {
                (WebApiServer.Rooms.Last().ownerUuid, WebApiServer.Rooms.Last().ownerName) = (aki.characterUuid, aki.name);
                UploadAs(aki, ("gimmick_type", "1"), ("pdf_byte_file", "talk.pdf"));
            });

            // The player's tap on it fetches the PDF, its file's name kept, and opens the viewer on it; closed, and the room entered
            // again (its world loaded anew), a tap opens it from the client's encrypted cache, with no new download.
            string pdf = "res/gimmick_content/download/pdf/" + WebApiServer.GimmickContents.Single().path.Split('?')[0];
            for (int open = 1; open <= 2; open++)
            {
                if (open == 2) EnterTheHall(room.roomUuid);
                TapAhead();
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is ShareContentPopup p && p.phase == PopupBase.Phase.View, 10), Diag());
                var viewer = PopupManager.Instance.GetPopup().transform.Find("Pdf");
                Assert.Equal(("3", 1), (viewer.Find("Menu/MaxPage").GetComponent<Text>().text, WebApiServer.Received.Count(r => r.Api == pdf)));
                UiAccountTests.Click(viewer.Find("Menu/Close"));
                Assert.True(EngineLoop.RunUntil(() => !PopupManager.Instance.GetPopup(), 5), Diag());
            }
            Assert.Equal("talk.pdf", ShareContentManager.Instance.GetTargetPDFDisplay("board").GetOverrideName(0));   // the file name its download offers
            Assert.False(MainMenu.Instance.Bottom.transform.Find("GimmickEdit").gameObject.activeInHierarchy);   // not the owner: no edit button

            // Aki sets a movie on it while the player is there: the room is told, and the player's tap opens its player menu,
            // whose Play plays it on the board's monitor; no frame threw.
            UploadAs(aki, ("gimmick_type", "2"), ("movie_url", "https://example.com/talk.mp4"), ("play_movie_area_type", "0"), ("play_movie_range", "20"));
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.GetUMP_EX("board")?.Path == "https://example.com/talk.mp4", 10), Diag());
            TapAhead();
            var menu = UnityEngine.Object.FindObjectOfType<WebVideoPlayerMenu>(true).transform;
            Assert.True(EngineLoop.RunUntil(() => menu.Find("Menu").gameObject.activeSelf, 10), Diag());
            Assert.True(menu.Find("Menu/Play").gameObject.activeSelf);
            UiAccountTests.Click(menu.Find("Menu/Play"));
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.GetUMP("board")?.IsPlaying() == true, 10), Diag());
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void AWorldsThreeDViewGimmickTappedShowsItInTheViewModeUntilItsCloseIsPressedTwiceInARow()
        {
            // The world's creator placed a model 5 m ahead whose tap asks the 3D view.
            EnterOwnRoom(Board.Substring(0, Board.IndexOf("{\"name\": \"Board\"")) + "{\"name\": \"Statue\", \"components\": [{\"type\": \"UnityEngine.Transform\", \"fields\": {\"lp\": {\"x\": 0, \"y\": 1, \"z\": 5}}}, " +
                "{\"type\": \"UnityEngine.BoxCollider\", \"fields\": {\"size\": {\"x\": 40, \"y\": 40, \"z\": 0.2}}}, {\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_Trigger\", \"fields\": {\"gimmickTrigger_\": [\"./Trigger\"]}}], " +
                "\"children\": [{\"name\": \"Trigger\", \"components\": [{\"type\": \"IwSdk.Component.Gimmick.Trigger.IW_GimmickTrigger_OnInteract\", \"fields\": {\"trigger_\": 1, \"action_\": [\"./Trigger/Action\"]}}], " +
                "\"children\": [{\"name\": \"Action\", \"components\": [{\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify\", \"fields\": {\"notifyType_\": 5}}]}]}]}");
            var camera = Delta.Device.DeviceTypeManager.Instance.Camera_.transform;
            EngineLoop.RunFrames(2);    // the player, sunk in the ground while the world loaded, put on it
            var at = camera.position;
            for (int i = 0; i < 2; i++)
            {
                TapAhead();
                Assert.True(EngineLoop.RunUntil(() => Ui3DView.instance != null && Delta.Device.CameraModeManager.CurrentCameraMode == Delta.Device.CameraMode.ViewProduct && !Delta.Device.CameraModeManager.Instance.isCameraChanging, 10), Diag());
                Assert.False(MainMenu.Instance.gameObject.activeSelf);
                Assert.IsType<Delta.Device.ViewProductCameraMode>(Delta.Device.CameraModeManager.Instance.CurrentCameraModeInstance);

                // Its close returns to the camera (back where it was) and the menu the player had; the next tap opens it again.
                UiAccountTests.Click(Ui3DView.instance.button1);
                Assert.True(EngineLoop.RunUntil(() => Delta.Device.CameraModeManager.CurrentCameraMode != Delta.Device.CameraMode.ViewProduct && MainMenu.Instance.gameObject.activeSelf, 5), Diag());
                Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(at, camera.position) < 0.01f, 5), at + " " + camera.position);
            }
        }

        [Fact]
        public void ALiveFloorsOperatorWindowSendsAUrlThatItsMonitorAndAnotherPlayerGet()
        {
            // The world's creator placed a live floor 5 m ahead: its streaming monitor (a preset URL, one camera set, its URL
            // action and the sync its build gave it) and the operator UI the world load opens for it.
            EnterOwnRoom(Board.Substring(0, Board.IndexOf("{\"name\": \"Board\"")) + "{\"name\": \"LiveFloor\", \"components\": [{\"type\": \"UnityEngine.Transform\", \"fields\": {\"lp\": {\"x\": 0, \"y\": 1, \"z\": 5}}}, " +
                "{\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_LiveFloor\", \"fields\": {\"liveMonitorMovie_\": \"./Monitor\"}}, {\"type\": \"IwSdk.Component.IW_LiveFloorUI\", \"fields\": {\"obsGimmick_\": \"./Monitor\"}}], " +
                "\"children\": [{\"name\": \"Monitor\", \"components\": [{\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_StreamingOBS\", \"fields\": {\"gimmickTrigger_\": [\"./Monitor/Trigger\"], \"obsSendURL_\": \"./Monitor/Trigger/Action\", " +
                "\"obsGimmickUI_\": \"./\", \"obsDefaultURLs_\": [\"https://live.example.com/stage\"], \"obsCameraActiveData_\": [{\"datActive_\": [true]}], \"objViewMesh_\": \"./Monitor/Screen\", \"objViewMeshBG_\": \"./Monitor/Frame\", " +
                "\"objViewCamera_\": \"./Monitor/CameraScreen\"}}, {\"type\": \"IwSdk.Component.Gimmick.IW_GimmickSynchronize\", \"fields\": {\"uuid_\": 60, \"actions_\": [1, 41], \"eachByte_\": [29, 272]}}], " +
                "\"children\": [{\"name\": \"Trigger\", \"components\": [{\"type\": \"IwSdk.Component.Gimmick.Trigger.IW_GimmickTrigger_None\", \"fields\": {\"action_\": [\"./Monitor/Trigger/Action\"]}}], \"children\": [{\"name\": \"Action\", " +
                "\"components\": [{\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetURL\", \"fields\": {\"gmkOBS_\": \"./Monitor\", \"receiver_\": [\"./Monitor\"]}}]}]}, " +
                "{\"name\": \"Screen\", \"active\": false, \"components\": [{\"type\": \"UnityEngine.MeshRenderer\"}]}, {\"name\": \"Frame\", \"components\": [{\"type\": \"UnityEngine.MeshRenderer\"}]}, " +
                "{\"name\": \"CameraScreen\", \"components\": [{\"type\": \"UnityEngine.MeshRenderer\"}]}]}]}");
            using var peer = new NetTests.Peer(WorldServer.Port, 901, 40);
            var window = UnityEngine.Object.FindObjectOfType<IW_BridgeGimmickLiveFloorUI>().transform;
            Assert.Equal("LiveFloor", window.parent.name);
            Assert.Equal("https://live.example.com/stage", window.Find("Url/Content").GetComponentInChildren<Button>().GetComponentInChildren<Text>().text);
            Assert.Equal("Active Camera Data _0", window.Find("Camera/Content").GetComponentInChildren<Button>().GetComponentInChildren<Text>().text);
            var monitor = UnityEngine.Object.FindObjectOfType<IwSdk.Component.Gimmick.Gadget.IW_StreamingOBS>();
            var sync = monitor.GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>();
            Assert.True(EngineLoop.RunUntil(() => sync.EntityID > 0, 10), Diag());   // the monitor in reach, asked of the server

            // A URL typed and sent goes to the room through the world server: the monitor streams it once the update comes
            // back, and another player gets the same update.
            window.Find("Url/Input").GetComponent<InputField>().text = "https://live.example.com/encore";
            UiAccountTests.Click(window.Find("Url/Send"));
            Assert.True(EngineLoop.RunUntil(() => monitor.obsSyncURL_ == "https://live.example.com/encore", 10), Diag());
            Assert.True(monitor.objViewMesh_.activeSelf && !monitor.objViewCamera_.activeSelf);
            string url = "";
            for (int i = 0; i < 300 && url == ""; i++)
            {
                var u = peer.Next(3);
                if (u.ReadUInt64() != sync.EntityID || u.ReadUInt16() != sync.GetOffset(IwSdk.Common.Constant.IW_GimmickActionType.SetURL)) continue;
                MrsGen.get_str(u.ReadBytes(u.ReadInt32()), 0u, ref url, 256u);
            }
            Assert.Equal("https://live.example.com/encore", url);
        }

        [Fact]
        public void AnotherPlayerKnownOnlyByWhereItStandsShowsAMarkerThere()
        {
            // In the lobby another player, there as the player comes in, stands 5 m ahead; its avatar is not asked for
            // (as for a far player, whose position alone the room sends): a marker shows at its feet instead.
            WebApiTests.LogIn();
            using var peer = new NetTests.Peer(WorldServer.Port);
            string me = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            var avatar = WorldPlayersTests.OtherAvatar(peer, out ushort offset, me);
            WorldPlayersTests.Stand(peer, avatar, offset, "usr_" + Guid.NewGuid(), 0f, me, 5f);
            Assert.True(EngineLoop.RunUntil(() => DistantSymbolManager.HasInstance && DistantSymbolManager.Instance.HasSymbol(peer.EntityId), 10), Diag());
            var marker = DistantSymbolManager.Instance.FindSymbol(peer.EntityId).transform;
            Assert.True(marker.gameObject.activeInHierarchy && marker.Find("Marker") != null);
            Assert.Equal(5f, marker.position.z, 2);
        }

        /// <summary>
        /// The ground and a gimmick the world's creator placed 5 m ahead, cast to the tapper alone, whose tap runs the given
        /// actions (each its object's components, its child path "./Trigger/A0", "./Trigger/A1"...).
        /// </summary>
        static string Ahead(params string[] actions) => Board.Substring(0, Board.IndexOf("{\"name\": \"Board\"")) +
            "{\"name\": \"Gadget\", \"components\": [{\"type\": \"UnityEngine.Transform\", \"fields\": {\"lp\": {\"x\": 0, \"y\": 1, \"z\": 5}}}, " +
            "{\"type\": \"UnityEngine.BoxCollider\", \"fields\": {\"size\": {\"x\": 40, \"y\": 40, \"z\": 0.2}}}, {\"type\": \"IwSdk.Component.Gimmick.Gadget.IW_Trigger\", " +
            "\"fields\": {\"castType\": 1, \"gimmickTrigger_\": [\"./Trigger\"]}}], \"children\": [{\"name\": \"Trigger\", \"components\": [{\"type\": " +
            "\"IwSdk.Component.Gimmick.Trigger.IW_GimmickTrigger_OnInteract\", \"fields\": {\"trigger_\": 1, \"action_\": [" + string.Join(", ", actions.Select((a, i) => "\"./Trigger/A" + i + "\"")) +
            "]}}], \"children\": [" + string.Join(", ", actions.Select((a, i) => "{\"name\": \"A" + i + "\", \"components\": [" + a + "]}")) + "]}]}";

        [Fact]
        public void AWorldsTryOnGimmickTappedDressesThePlayerInItsAvatarAndItsEmptyOneAsksNothing()
        {
            // The world's creator uploaded an avatar and set its tap to try it on, after a try-on left without its avatar.
            WebApiServer.Binaries["bin_robe"] = WebApiServer.SealedBundle("bin_robe", 1, "Robe.prefab.json", "{\"name\": \"Robe\", \"components\": [{\"type\": \"UnityEngine.Animator\"}, {\"type\": \"IW_AvatarParameter\"}]}");
            try
            {
                EnterOwnRoom(Ahead("{\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_TryOnAvatar\"}",
                    "{\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_TryOnAvatar\", \"fields\": {\"binaryCode_\": \"bin_robe\"}}"));
                TapAhead();
                Assert.True(EngineLoop.RunUntil(() => Delta.Device.MoveManager.Instance.Avatar != null && Delta.Device.MoveManager.Instance.Avatar.name.StartsWith("Robe"), 10), Diag());
                Assert.Equal(new[] { "bin_robe" }, WebApiServer.Received.Where(r => r.Api == "binary/info/avatar").Select(r => r["binary_code"]));
                Assert.Contains(WebApiServer.Received, r => r.Api.StartsWith("res/binary/download/") && r.Api.EndsWith("/bin_robe"));
            }
            finally { WebApiServer.Binaries.Remove("bin_robe"); }
        }

        [Fact]
        public void AWorldsShopGimmickTappedOpensItsCheckoutPageInTheWebViewAndAStorePaymentAsksNothing()
        {
            // The world's creator set a tap's payments: one in the app's store, one in its shop's product page.
            EnterOwnRoom(Ahead("{\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_Payment\", \"fields\": {\"payType_\": 1, \"productId_\": \"cap\", \"url_\": \"https://shop.example.com/products/cap\"}}",
                "{\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_Payment\", \"fields\": {\"payType_\": 2, \"url_\": \"https://shop.example.com/products/tee\"}}"));
            TapAhead();
            Assert.True(EngineLoop.RunUntil(() => Delta.Webview.WebviewControl.Instance.IndicateAreaObj != null, 10), Diag());
            Assert.Equal("https://shop.example.com/products/tee/checkout", Delta.Webview.WebviewControl.Instance.IndicateAreaObj.GetComponentInChildren<ZenFulcrum.EmbeddedBrowser.Browser>().Url);
            Assert.Equal(new[] { "https://shop.example.com/products/tee" }, WebApiServer.Received.Where(r => r.Api == "shop/url").Select(r => r["url"]));
        }

        [Fact]
        public void AWorldsSelfieCameraCastToThePlayerAloneFollowsThePlayersAvatar()
        {
            // The world's creator set a tap to hang its camera 2 m before the tapper's avatar's hips, looking at its head.
            EnterOwnRoom(Ahead("{\"type\": \"UnityEngine.Camera\"}, {\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetSelfieCamera\", \"fields\": {\"actSelfieCamera_\": \"./Trigger/A0\", \"actCameraOffset_\": 2, \"actAttachAvatarBone_\": 0, \"actLockAtAvatarBone_\": 10}}"));
            var avatar = Delta.Device.MoveManager.Instance.Avatar.transform;
            avatar.GetComponentInChildren<Animator>().avatar = new UnityEngine.Avatar();    // a humanoid rig: its hips at its feet, its head above
            new GameObject("Hips").transform.SetParent(avatar, false);
            var head = new GameObject("Head").transform;
            head.SetParent(avatar, false);
            head.localPosition = new Vector3(0, 1.5f, 0);
            TapAhead();
            var camera = UnityEngine.Object.FindObjectOfType<IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetSelfieCamera>().transform;
            Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(camera.position, avatar.position + avatar.forward * 2) < 0.01f, 5), Diag());
            Assert.True(Vector3.Angle(camera.forward, head.position - camera.position) < 0.1f);
            avatar.position += new Vector3(3, 0, 1);
            Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(camera.position, avatar.position + avatar.forward * 2) < 0.01f, 5), Diag());
        }

        [Fact]
        public void AWorldsDoorsTakeThePlayerOfAWorldsPageRoomToTheNextRoomTwiceInARow()
        {
            // The hall's door leads to the annex, whose door leads to the lobby.
            string Door(string to) => Ahead("{\"type\": \"IwSdk.Component.Gimmick.Action.IW_GimmickAction_WorldChange\", \"fields\": {\"changeWorldKey_\": \"" + to + "\"}}");
            var annex = new WebApiServer.Room { roomId = 41, roomUuid = "room_" + Guid.NewGuid(), roomName = "Annex", binaryCode = World(Door("room_0001")) };
            WebApiServer.Rooms.Add(annex);
            try
            {
                EnterOwnRoom(Door(annex.roomUuid));
                TapAhead();
                Assert.True(EngineLoop.RunUntil(() => RoomTests.InRoom(annex.roomUuid), 30), Diag());
                TapAhead();
                Assert.True(EngineLoop.RunUntil(() => RoomTests.InRoom("room_0001"), 30), Diag());
            }
            finally { WebApiServer.Rooms.Remove(annex); }
        }
    }
}
