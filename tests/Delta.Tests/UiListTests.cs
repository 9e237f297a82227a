/*
 * Drives the list screens end to end: each test builds the real prefab or popup, serves it from
 * WebApiServer or WorldServer, advances frames with EngineLoop and reads back what the scroll
 * views show. The constructor logs in a fresh account, loads the main menu and waits for the two
 * csv word lists, so every test starts from a logged-in menu. Dispose undoes the shared server and
 * room state. Click replays a full button press, and Shown and Texts read the rows of a
 * ScrollRect's content in order. Tests that need a room call EnterWorld first, and JoinPeer adds a
 * raw second client to that room.
 */
using System;
using System.Linq;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Ui.Common.NetworkTest;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The list screens of 004 (worlds, text chat, private chat invites, direct messages, the full-screen
    /// image, network test) driven through their own controllers against the web API and world server stand-ins.
    /// </summary>
    [Collection("engine")]
    public class UiListTests : IDisposable
    {
        /// <summary>
        /// The account the constructor logs in; tests use its character uuid as the owner or sender
        /// they expect to see.
        /// </summary>
        readonly WebApiServer.Account me;
        internal WebApiServer.Account Me => me;

        public UiListTests()
        {
            // Reset comes first so that no frames, popups or objects from an earlier test in the
            // "engine" collection carry into this one.
            EngineLoop.Reset();
            Setup.StartTheWebApi();
            // The manager is enabled and given one frame before the account is logged in.
            UserInfoManager.Instance.enabled = true;
            EngineLoop.Tick();
            me = Setup.LogInAFreshAccount();
            Setup.PopupsAndThumbnails();
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>(UIPrefabPath.MainMenu));
            // The word lists the text checks use, loaded at the start as AppStarter does.
            _ = (bool)Delta.Core.Utility.WordChecker.Instance;
            // Waits up to 5 seconds until both csv requests have reached WebApiServer. The two
            // frames after that give the menu and the answers time to be handled before a test
            // starts.
            EngineLoop.RunUntil(() => WebApiServer.Received.Count(r => r.Api.StartsWith("csv/")) == 2, 5);
            EngineLoop.RunFrames(2);
        }

        public void Dispose()
        {
            // Only rooms added by tests, with ids above 1, are dropped. Room 1 lists as Lobby and
            // is the room EnterWorld enters, so it stays for the next test.
            WebApiServer.Rooms.RemoveAll(r => r.roomId > 1);
            RoomManager.Reset();
            WebApiServer.BenchmarkResults.Clear();
            WebApiServer.NetworkTestServers.Clear();
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
        }

        /// <summary>A uGUI button press on a UiColliderButton: pointer down and up, then the Button's click.</summary>
        internal static void Click(Component button)
        {
            // The pointer calls get null event data. The click listeners run only through the
            // explicit onClick.Invoke that follows.
            button.GetComponent<UiColliderButton>().OnPointerDown(null);
            button.GetComponent<UiColliderButton>().OnPointerUp(null);
            button.GetComponent<Button>().onClick.Invoke();
        }

        internal static string[] Shown<C>(Component view) where C : Component
        {
            // Returns the names of the content's direct children in sibling order, so an assertion
            // on the array also checks the order the list shows.
            return view.GetComponent<ScrollRect>().content.Cast<Transform>().Select(t => t.name).ToArray();
        }

        [Fact]
        public void WorldsListRoomsLeavingBlockedOwnersOutAndTheSearchNarrowsThem()
        {
            // Two rooms beyond room 1: "Cafe" is owned by a user that the next line marks as
            // blocked, and "Stage" is owned by the logged-in account.
            WebApiServer.Rooms.Add(new WebApiServer.Room { roomId = 2, roomUuid = "room_0002", roomName = "Cafe", ownerUuid = "usr_blocked" });
            WebApiServer.Rooms.Add(new WebApiServer.Room { roomId = 3, roomUuid = "room_0003", roomName = "Stage", ownerUuid = me.characterUuid });
            // The block is recorded only in the client's BlockUserDic. The expected list of Lobby
            // and Stage shows that Cafe is left out.
            UserInfoManager.Instance.UserInfo.BlockUserDic["usr_blocked"] = new CharacterData { characterUuid = "usr_blocked" };
            // The worlds page as the game menu makes it.
            var worlds = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/MenuObj/Worlds"))).GetComponent<MenuWorlds>();
            var grid = worlds.GetComponentInChildren<RoomGridScrollView>();

            worlds.Initialize();
            // Waits until two rooms are drawn, then checks which ones: Lobby and Stage, in that
            // order.
            Assert.True(EngineLoop.RunUntil(() => Shown<NodeRoom>(grid).Length == 2, 5));
            Assert.Equal(new[] { "Lobby", "Stage" }, Shown<NodeRoom>(grid));

            // The search popup's keyword narrows the World tab to the rooms whose name holds it.
            Click(worlds.transform.Find("Search"));
            // The Search button opens RoomSearchPopup, which is then the top popup.
            var search = (RoomSearchPopup)PopupManager.Instance.GetPopup();
            search.transform.Find("Keyword").GetComponent<InputField>().text = "sta";
            // TrySort applies the keyword. Because "sta" finds "Stage" with its capital S, the
            // match does not depend on case.
            search.TrySort();
            // The wait needs both the room/search/world_rooms request and the grid shrinking to
            // one row, so the earlier two-row grid cannot satisfy it.
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api == "room/search/world_rooms") && Shown<NodeRoom>(grid).Length == 1, 5));
            Assert.Equal(new[] { "Stage" }, Shown<NodeRoom>(grid));
        }

        static string[] Texts(Component view, string child)
        {
            // Works like Shown, but reads the Text on the named child of each row, for example
            // "Body" for a message line or "Uuid" for a conversation partner.
            return view.GetComponent<ScrollRect>().content.Cast<Transform>().Select(t => t.Find(child).GetComponent<Text>().text).ToArray();
        }

        [Fact]
        public void DirectMessagesSendALineListItAndListTheConversationsRefusingAnEmptyLine()
        {
            // A Guid in the uuid makes the friend unique to this test, so the single-entry log
            // check below cannot pick up another test's conversation.
            var friend = new WebApiServer.Account { characterId = 900, characterUuid = "usr_friend" + Guid.NewGuid(), accountToken = "t", name = "friend" };
            WebApiServer.Accounts.Add(friend);

            PopupDirectMessage.Open(friend.name, friend.characterUuid, false);
            var popup = (PopupDirectMessage)PopupManager.Instance.GetPopup();
            var grid = popup.GetComponentInChildren<DirectMessageGridScrollView>();
            // The history request, direct_message/list, is awaited before typing, so the grid's
            // first fill comes before the line is sent.
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api == "direct_message/list"), 5));
            popup.transform.Find("Input").GetComponent<InputField>().text = "hello there";
            popup.OnSend();
            // The sent line must appear as the only row, and the next assertion shows the input
            // box is emptied by the send.
            Assert.True(EngineLoop.RunUntil(() => Texts(grid, "Body").SequenceEqual(new[] { "hello there" }), 5));
            Assert.Equal("", popup.transform.Find("Input").GetComponent<InputField>().text);

            // A second send with the now empty input must be refused: an error popup shows and
            // direct_message/send still counts exactly one request.
            popup.OnSend();
            Assert.True(EngineLoop.RunUntil(() => ErrorPopup.IsShowErrorPopup(), 5));
            Assert.Single(WebApiServer.Received, r => r.Api == "direct_message/send");

            // The conversations log must list the friend once by uuid, with the last line sent as
            // its body.
            PopupDMLog.Open();
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupDMLog, 5));
            var log = PopupManager.Instance.GetPopup().GetComponentInChildren<DMLogGridScrollView>();
            Assert.True(EngineLoop.RunUntil(() => Texts(log, "Uuid").SequenceEqual(new[] { friend.characterUuid }), 5));
            Assert.Equal(new[] { "hello there" }, Texts(log, "Body"));
        }

        [Fact]
        public void NetworkTestOpenedOnTheTitleFetchesTheServerListAndReachesTheWorldServerButNotADeadOne()
        {
            // The content host's list names the world server stand-in and, before it, a proxy on a port nothing listens on.
            int worldPort = WorldServer.Start(0);
            // The dead port means one entry in the list is bound to fail.
            WebApiServer.NetworkTestServers.Add(new WebApiServer.NetworkTestServer { name = "Proxy", port = Setup.DeadPort(), type = 3 });

            // The title's network test button: its start popup, then OK opens the test.
            var title = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Title/Title 2d")).GetComponent<Delta.Ui.Title.TitleUi>();
            title.NetworkTest();
            // Button1 is pressed only after the start popup reaches the View phase; that press
            // opens NetworkTestPopup.
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is TestStartPopup p && p.phase == PopupBase.Phase.View, 5));
            Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<NetworkTestPopup>() != null, 5));
            var popup = UnityEngine.Object.FindObjectOfType<NetworkTestPopup>();
            // Once every server has been tried, the test posts one benchmark result. The 20-second
            // wait is the longest in this class because the run includes a connection that cannot
            // succeed.
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.BenchmarkResults.Count == 1, 20));
            Assert.Equal("OK", System.Text.Json.JsonDocument.Parse(WebApiServer.BenchmarkResults[0]).RootElement.GetProperty("getServerList").GetString());
            var content = popup.transform.Find("Scroll/Viewport/Content");
            // Finds a result row, meaning a content child with exactly three children whose first
            // text is the server name followed by the fixed test suffix. It returns the text under
            // the row's third child.
            string Result(string name) => content.Cast<Transform>().First(r => r.childCount == 3 && r.GetChild(0).GetComponentInChildren<Text>().text == name + "接続テスト").GetChild(2).GetComponentInChildren<Text>().text;
            // Proxy, on the dead port, reads NG, while World reads OK.
            Assert.Contains("NG", Result("Proxy"));
            Assert.Contains("OK", Result("World"));
            var sent = System.Text.Json.JsonDocument.Parse(WebApiServer.BenchmarkResults[0]).RootElement.GetProperty("serverData").EnumerateArray();
            // Each serverData entry is joined as "port status". If the world server had taken port
            // 51234, "51234 OK" must be among them.
            Assert.Contains(worldPort + " OK", sent.Select(e => e.GetProperty("port").GetString() + " " + e.GetProperty("status").GetString()));
        }

        /// <summary>
        /// Enters room 1 of the world server stand-in and makes the player's avatar, as the world scene does once loaded
        /// (room/allow, FrontierNetworkManager.Connection, NetworkPlayerManager.CreateVcObj; see NetTests).
        /// </summary>
        void EnterWorld()
        {
            // Port 0 again; the chosen port is read back later through WorldServer.Port.
            WorldServer.Start(0);
            // The access key is set both on the account WebApiServer holds and on the client's
            // LoginInfo, so the two agree when room 1 is entered.
            me.accessKey = 4242;
            var login = UserInfoManager.Instance.UserInfo.LoginInfo;
            login.accessKey = me.accessKey;
            // The main scene managers are built first, then handed with the login to EnterRoomOne.
            Setup.EnterRoomOne(Start.Program.BuildMainSceneManagers(), login);
            NetTests.CreateAvatar(Vector3.zero);
        }

        [Fact]
        public void TextChatInputSendsALineThroughTheWorldServerAndTheRoomLogShowsItComingBack()
        {
            EnterWorld();
            // The main menu's chat panel: its text chat input, and its chat log that the room's join opened.
            var pileUp = MainMenu.Instance.PileUp;
            // Lines reads every Text under this content, inactive ones included.
            var log = pileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.Area).transform.Find("RTLog/Scroll/Content");
            // Opens the input on the C_WORLD channel, so the line is sent through WorldServer.
            pileUp.nodeTextChatInput.OpenTextChatInput(ClientReceiver.ChannelType.C_WORLD);
            pileUp.inputField.text = "hello world";
            pileUp.nodeTextChatInput.OnSend(null);
            // The input is cleared at once by OnSend, before anything comes back.
            Assert.Equal("", pileUp.inputField.text);
            string[] Lines() => log.GetComponentsInChildren<Text>(true).Select(t => t.text).ToArray();
            // A log row must end with " hello world", which leaves room for whatever the log puts
            // before the text.
            Assert.True(EngineLoop.RunUntil(() => Lines().Any(l => l.EndsWith(" hello world")), 5));
        }

        /// <summary>A second user in room 1, as a raw client of the world server: joins and keeps the user unicasts it gets.</summary>
        static System.Collections.Concurrent.ConcurrentQueue<byte[]> JoinPeer(ulong userId)
        {
            // Lets userId into room 1 with key 9009, the same key the join record below carries.
            WorldServer.Allow(1, userId, 9009);
            var got = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();
            var link = MrsLink.Connect("127.0.0.1", WorldServer.Port, 2000, (l, kind, options, type, seq, payload) =>
            {
                if (kind == MrsLink.Kind.Connected)
                {
                    // On connect, writes the join record (room 1, the user id and key 9009 as
                    // ulongs, then two ushort fields) and sends it through l.Write.
                    var join = new System.IO.MemoryStream();
                    var w = new System.IO.BinaryWriter(join);
                    w.Write(1ul); w.Write(userId); w.Write(9009ul); w.Write((ushort)0); w.Write((ushort)64);
                    l.Write(0, 1, join.ToArray(), (int)join.Length);
                }
                else if (kind == MrsLink.Kind.Record && type == 12) got.Enqueue(payload);
            });
            // The queue is filled from the link callback, hence the concurrent type.
            return got;
        }

        [Fact]
        public void PrivateTextChatInviteReachesItsAddresseeAndIsRefusedForSomeoneOutOfTheArea()
        {
            EnterWorld();
            // The peer joins the server as user 900, and AddJoinUser gives the client "usr_peer"
            // with the same id; "usr_gone" is never added.
            var peer = JoinPeer(900);
            RoomInfoManager.Instance.AddJoinUser(new RoomUserinfo { characterUuid = "usr_peer", characterId = 900, name = "peer" });
            EngineLoop.RunFrames(5);
            // Ask sends an invite and confirms it with Event1 once the two-button popup is in
            // View. It then returns the body text of the OK popup that follows.
            string Ask(string to)
            {
                PrivateTextChatManager.Instance.SendRequest1(to);
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5));
                ((Common2ButtonPopup)PopupManager.Instance.GetPopup()).Event1();
                Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk, 5));
                return PopupManager.Instance.GetPopup().transform.Find("Body").GetComponent<Text>().text;
            }
            // A uuid that is not among the joined users gets the out-of-area text, while the
            // joined peer gets a text naming "peer".
            Assert.Contains("エリア外", Ask("usr_gone"));
            Assert.Contains("peerに", Ask("usr_peer"));
            byte[] sent = null;
            // The invite that reached the peer carries the sender's character uuid as ASCII text
            // in its payload.
            Assert.True(EngineLoop.RunUntil(() => peer.TryDequeue(out sent), 5));
            Assert.Contains(me.characterUuid, System.Text.Encoding.ASCII.GetString(sent));
        }

        [Fact]
        public void FullScreenTextureFitsAWorldImageToTheScreenAndItsButtonClosesIt()
        {
            // The bridge as the app installs it; a world image tapped calls its single image view.
            Delta.Core.Utility.SingletonMonoBehaviour<Delta.VtClient.IW_Bridge>.Instance.Initialize();
            // A 400 x 100 image: its long side is four times the 100-wide background, so the
            // parent scale is 100 / 400 = 0.25.
            var image = new Texture2D(400, 100);
            Delta.Core.Utility.SingletonMonoBehaviour<Delta.VtClient.IW_Bridge>.Instance.BridgeGimmick.SetSingleImageView(image);
            // SetSingleImageView puts the popup up at once; it is the top popup on the very next
            // line with no frame run.
            var view = (Popup_FullScreenTexture)PopupManager.Instance.GetPopup();
            Assert.Same(image, view.Replace.sprite.texture);
            Assert.Equal(0.25f, view.Replace.transform.parent.localScale.x);    // its long side on the 100-wide background
            Assert.True(EngineLoop.RunUntil(() => view.phase == PopupBase.Phase.View, 5));
            // The Ok button is pressed once the popup is in View. After that the popup object is
            // destroyed, which the !view check sees as Unity's null.
            Click(view.transform.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => !view, 5));
        }
    }
}
