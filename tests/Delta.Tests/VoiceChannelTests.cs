using System;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.Common.NetworkTest;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using Delta.Ui.World;
using Delta.VtClient;
using Frontier.VtClient.Gimmick;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using Servers;
using cyvevik;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>The click blocker, the network test inquiry, the log menu, the virtual human by voice, private voice chat.</summary>
    [Collection("engine")]
    public class VoiceChannelTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();
        readonly WebRequestManager.ConnectURLtype server = WebRequestManager.URLtype;

        static readonly System.Collections.Generic.List<string> logs = new System.Collections.Generic.List<string>();
        static VoiceChannelTests() { Application.logMessageReceived += (m, st, t) => { lock (logs) logs.Add(t + ": " + m + (t == LogType.Exception ? st : "")); }; }
        public VoiceChannelTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);   // the device's data folder, there even if nothing saves
        }

        public void Dispose()
        {
            IWClient.OnConnect = IWClient.OnConnectionNotFound = IWClient.OnInvalidDisconnected = null;
            IWClient.OnRecconectTry = null;
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid is "usr_77" or "usr_90");
            RoomManager.Reset();
            WebApiServer.NetworkTestServers.Clear();
            WebApiServer.Inquiries.Clear();
            WebApiServer.VoiceChannels.Clear();
            WebApiServer.BenchmarkResults.Clear();
            WebRequestManager.URLtype = server;     // the start sets it from its scene
            WebApiServer.ChatReply = message => message;
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            VoiceServer.Stop();
            run.Dispose();
        }

        [Fact]
        public void TheClickBlockersFrontScreenIsUpWhileTheRoomJoinLoadsAndDownAfter()
        {
            WebApiTests.LogIn();
            var front = ClickBlocker.Instance.transform.Find("ScreenFront").gameObject;
            Assert.True(EngineLoop.RunUntil(() => RoomManager.NowRequestJoin() && front.activeSelf, 20));
            Assert.True(EngineLoop.RunUntil(() => !RoomManager.NowRequestJoin() && IWClient.Instance.inRoom, 30));
            Assert.False(front.activeSelf);
        }
    
        /// <summary>The app's start as start/ runs it, a build of the given server type, up to its title with the terms agreed to.</summary>
        static TitleUi Title(WebRequestManager.ConnectURLtype server)
        {
            Start.Program.RegisterScenes();
            UnityEngine.SceneManagement.SceneManager.Scenes[Start.Program.FirstScene] = () => Start.Program.BuildStartScene().ConnectURLtype = server;
            UnityEngine.SceneManagement.SceneManager.LoadScene(Start.Program.FirstScene);
            Assert.True(EngineLoop.RunUntil(() => TitleUi.HasInstance, 20));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCheckTermsOfService p && p.isActiveAndEnabled, 10));
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("ServiceCheck"));
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Ok"));
            return TitleUi.Instance;
        }

        static T Showing<T>() where T : PopupBase
        {
            bool shown = EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<T>() is T p && p.phase == PopupBase.Phase.View, 20);
            lock (logs) Assert.True(shown, typeof(T).Name + ": " + PopupManager.Instance.GetPopup() + PopupManager.Instance.GetPopup()?.transform.Find("Body")?.GetComponent<Text>().text + string.Join("\n", logs.Where(l => l.StartsWith("Exception") && !l.Contains("AttentionManager") && !l.Contains("NetworkAntenna") && !l.Contains("LoadManager")).Distinct().TakeLast(3)));
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        [Fact]
        public void TheTitlesServerTestShowsAFailedServerAndTheNetworkTestSendsTheMailInquiryWithItsLog()
        {
            // The content host lists two app web servers nothing answers at (the automatic test skips its list's first row).
            WorldServer.Start(0);
            for (int i = 0; i < 2; i++)
                WebApiServer.NetworkTestServers.Add(new WebApiServer.NetworkTestServer { name = "Api", address = "http://127.0.0.1:" + Setup.DeadPort() + "/", type = 2 });
            // A test build's server type runs the connection test once the terms are agreed to, ServerConnect up meanwhile.
            var title = Title(WebRequestManager.ConnectURLtype.Test01);
            var connect = title.transform.Find("ServerConnect");
            Assert.True(connect.gameObject.activeSelf);
            var failed = Showing<AutoTestFailedPopup>();
            Assert.Equal("通信エラー", failed.transform.Find("Title").GetComponent<Text>().text);
            Assert.Equal(new[] { "FAQ", "閉じる", "承諾" }, new[] { "Button1", "Button2", "Button3" }.Select(b => failed.transform.Find(b + "/Text").GetComponent<Text>().text));
            var serverTest = title.transform.Find("ServerTest").gameObject;
            Assert.True(serverTest.activeSelf && !title.startLoginButton.activeSelf && !connect.gameObject.activeSelf);

            // Closed, the title's ServerTest runs it again; failed again, its accept lets the user go on.
            UiAccountTests.Click(failed.transform.Find("Button2"));
            Assert.True(EngineLoop.RunUntil(() => !failed, 5));
            UiAccountTests.Click(serverTest.transform);
            Assert.True(connect.gameObject.activeSelf && !serverTest.activeSelf);
            UiAccountTests.Click(Showing<AutoTestFailedPopup>().transform.Find("Button3"));
            Assert.True(EngineLoop.RunUntil(() => title.startLoginButton.activeSelf && !connect.gameObject.activeSelf && !serverTest.activeSelf, 5));

            // The title's network test: its result offers the mail inquiry, which sends the test's log with the address typed.
            UiAccountTests.Click(title.transform.Find("NetworkTest"));
            UiAccountTests.Click(Showing<TestStartPopup>().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<NetworkTestPopup>() != null, 5));
            var content = UnityEngine.Object.FindObjectOfType<NetworkTestPopup>().transform.Find("Scroll/Viewport/Content");
            Button Mail() => content.GetComponentsInChildren<Button>().FirstOrDefault(b => b.GetComponentInChildren<Text>().text == "メールでのお問い合わせ");
            Assert.True(EngineLoop.RunUntil(() => Mail() != null, 30));
            UiAccountTests.Click(Mail());
            var inquiry = Showing<InquiryTestPopup>();
            Assert.Contains("Api", inquiry.transform.Find("Log").GetComponent<Text>().text);
            inquiry.mailAddress.text = "me@example.com";
            EngineLoop.RunFrames(1);
            UiAccountTests.Click(inquiry.transform.Find("Button1"));
            var sent = Showing<PopupCommonOk>();
            lock (logs) Assert.True("お問い合わせを送信しました。" == sent.transform.Find("Body").GetComponent<Text>().text, string.Join("\n", EngineLoop.Errors) + string.Join("\n", logs.Where(l => l.StartsWith("Exc") || l.StartsWith("Err"))));
            var (mail, log) = Assert.Single(WebApiServer.Inquiries);
            Assert.Equal("me@example.com", mail);
            Assert.Contains("Api", log);
            Assert.DoesNotContain(EngineLoop.Errors, e => e is NullReferenceException);
        }

        [Fact]
        public void APickedUpChatItemOpensTheLogMenuWhoseReleaseDropsIt()
        {
            WebApiTests.LogIn();
            Assert.True(EngineLoop.RunUntil(() => !RoomManager.NowRequestJoin() && IWClient.Instance.inRoom && IW_Bridge.Instance.isFadeinFinishedEvent, 30));
            // A pickable chat item as a world's creator places it: picked up by its interact.
            var item = new GameObject("chat item");
            var pickup = item.AddComponent<IW_Pickup>();
            item.AddComponent<IW_PickupableChat>();
            var trigger = pickup.MakeTriggerCluster(IW_GimmickTriggerType.OnInteract).GetComponent<IW_GimmickTriggerCluster>();
            var action = new GameObject("IW_GimmickActionCluster");
            action.transform.parent = trigger.transform;
            trigger.AddAction(action);
            action.AddComponent<IW_GimmickAction_Pickup>().AddReceiver(item);
            var world = new GameObject("world");
            item.transform.parent = world.transform;
            IW_GimmickBase.BuildSynchronize(world);
            var sync = item.GetComponent<IW_GimmickSynchronize>();
            sync.UUID = 42;                         // the number the world's build gave it
            IWEntityQuery.QueryEntity(sync);        // as the network manager asks for gimmicks in reach
            Assert.True(EngineLoop.RunUntil(() => sync.EntityID > 0));
            // The right hand's pointer on it, and its click (with the event system the scene holds, nothing of the UI focused).
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            item.AddComponent<BoxCollider>();
            item.transform.position = new Vector3(0, 50, 0);
            var bridge = IW_Bridge.Instance.BridgeGimmick;
            Assert.True(bridge.UpdateGimmickSelect(new Ray(new Vector3(0, 50, -3), Vector3.forward), false, out _, Delta.Device.HandControllerBase.HandType.R));
            bridge.UpdateGimmickExecute(Delta.Device.HandControllerBase.HandType.R);

            Delta.Ui.GameMenu.UiLogMenu menu = null;
            Assert.True(EngineLoop.RunUntil(() => (menu = UnityEngine.Object.FindObjectOfType<Delta.Ui.GameMenu.UiLogMenu>()) != null, 5), string.Join("\n", EngineLoop.Errors));
            Assert.True(bridge.isPickedUp(pickup));
            Assert.Same(menu.gameObject, item.GetComponent<IW_PickupableChat>().Menu);
            UiListTests.Click(menu.transform.Find("Release"));
            Assert.True(EngineLoop.RunUntil(() => menu == null && !bridge.isPickedUp(pickup), 5), bridge.isPickedUp(pickup) + string.Join("\n", EngineLoop.Errors));
        }

        [Fact]
        public void TheVirtualHumansVoiceInputIsRecognisedAndGoesOnAsTypedText()
        {
            UserInfoManager.Instance.enabled = true;
            EngineLoop.Tick();
            Setup.LogInAFreshAccount();
            WebApiServer.CharacterPrompts["guide"] = "You are the hall's guide.";
            WebApiServer.ChatReply = message => message.EndsWith("Where am I?") ? "In the hall." : "Pardon?";
            WebApiServer.SpeechText = "Where am I?";
            // The voice engine's microphone on, as the mic button turns it on.
            Microphone.devices = new[] { "mic" };
            cyvevik.MMVVEngine.StartMicDevice("mic");
            // The world's virtual human with voice input, joined as DF2ClientDelta's setup joins them: what is heard goes on as typed text does.
            var bot = new GameObject("bot", typeof(AudioSource));
            var chat = bot.AddComponent<VirtualHumanChatRequest>();
            var voiceInput = new VirtualHumanSpeechToText();
            voiceInput.Initialize(bot.GetComponent<AudioSource>());
            voiceInput.QuestionByVoiceInput += chat.RequestChat;
            string answer = null;
            chat.GetChatResponse += text => answer = text;
            chat.Initialize("[guide]");
            Assert.True(EngineLoop.RunUntil(() => WebRequestManager.Instance.JsonText?.Contains("listCharacterPrompt") == true, 10));

            // Half a second recorded (16-bit samples at the microphone's rate), as the push-to-talk button's release sends it.
            voiceInput.RequestSpeechToText(new byte[cyvevik.MMVVEngine.micFrequency], 0.5f, chat);
            Assert.True(EngineLoop.RunUntil(() => answer != null, 10), string.Join("\n", EngineLoop.Errors));
            Assert.Equal("In the hall.", answer);
            var heard = WebApiServer.Received.Single(r => r.Api == "virtual_human/speech_to_text")["audio_message"];
            Assert.Equal(("RIFF", "WAVE"), (heard.Substring(0, 4), heard.Substring(8, 4)));
            cyvevik.MMVVEngine.EndMicDevice();
        }
            /// <summary>
        /// Logged in as usr_77 in room 1 with voice chat on (the voice server stand-in where room/allow names it), the room/allow
        /// answer kept as the room join keeps it, the player's avatar made and the common menu from its prefab; Aki (usr_90),
        /// another client's player (its world user 90), standing near with its model. Returns Aki's client and Aki's small profile.
        /// </summary>
        internal static (NetTests.Peer, UiColliderOtherPlayer) InRoomWithAki()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(EngineLoop.Context);   // the app's async void callbacks resume in a frame
            WorldServer.Start(0);
            Setup.StartTheVoiceServer();
            AppConfig.VoiceChatEnabled = true;
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/MMVV/MMVVServiceManager"));   // as the app's start makes it
            var login = Setup.LogInAs(77, 4242);
            Setup.PopupsAndThumbnails();
            var network = Start.Program.BuildMainSceneManagers();
            EngineLoop.Tick();
            bool allowed = false;
            WebRequestManager.Instance.StartRequest("room/allow", WebRequestManager.ReceiveType.Json, RoomAllowContainer.GetRequestData("room_0001", null, null),
                () => allowed = (Delta.Device.MoveManager.Instance.roomAllowData = RoomAllowContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat) != null);
            Assert.True(EngineLoop.RunUntil(() => allowed, 5));
            UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = new AvatarInfo { binaryCode = WebApiServer.PlainAvatarCode, binaryVersion = 1 };
            _ = NetworkPlayerManager.Instance;
            IW_Bridge.Instance.Initialize();
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/CommonMenu")).GetComponent<CommonMenu>().Initialize();
            bool profile = false;
            UserInfoManager.Instance.GetMyProfileData(() => profile = true);
            Assert.True(EngineLoop.RunUntil(() => profile, 5));
            Delta.Device.MoveManager.Instance.MoveSimulateObjInstance();
            UserInfoManager.Instance.eventTicketInfo = new EventTicketInfo();
            RoomInfoManager.Instance._nowEventAreaInfo = new EventAreaInfo();
            Delta.ARServiceManager.Setup();
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 90, characterUuid = "usr_90", name = "Aki", accountToken = "tok90" });
            var aki = new NetTests.Peer(WorldServer.Port, 90);
            Setup.EnterRoomOne(network, login);   // the join makes the player's avatar
            var record = WorldPlayersTests.OtherAvatar(aki, out ushort offset);
            int at = record.AsSpan().IndexOf("usr_77"u8);
            BitConverter.GetBytes(90UL).CopyTo(record, at + 192);   // the record's user id (after its uuid, name and comment): Aki's
            WorldPlayersTests.Stand(aki, record, offset, "usr_90", 2f);
            Assert.True(EngineLoop.RunUntil(() => OtherAvatarManager.Instance.GetAvatarObject("usr_90") != null));
            var other = OtherAvatarManager.Instance.OtherList.UserDic["usr_90"];
            other.AvatarObj = new GameObject("Model", typeof(Animator));
            other.CreateAvatar(other.transform, true);
            UiColliderOtherPlayer tap = null;
            Assert.True(EngineLoop.RunUntil(() => (tap = other.munObjavatarObj.GetComponentInChildren<UiColliderOtherPlayer>()) != null));
            Assert.True(EngineLoop.RunUntil(() => MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn, 10), Logged());
            return (aki, tap);
        }

        static void Ok<T>() where T : PopupBase
        {
            var popup = Showing<T>();
            if (popup is Common2ButtonPopup two) two.Event1();
            else UiListTests.Click(popup.transform.Find("Ok"));
        }

        /// <summary>The uuids the main menu's private voice chat list shows.</summary>
        static string[] PrivateList() => MainMenu.Instance.transform.Find("VoiceChatInfoManager/Private/Users/List").gameObject.activeInHierarchy
            ? MainMenu.Instance.transform.Find("VoiceChatInfoManager/Private/Users/List").GetComponentsInChildren<NodeVoiceChatUser>(true).Select(n => n.info.userBaseInfoDisplayController.uuid).OrderBy(u => u).ToArray() : new string[0];

        [Fact]
        public void TheUserAsksAnotherPlayerForAPrivateVoiceChatFromTheirProfileTalksWithThemAndLeaves()
        {
            var (aki, tap) = InRoomWithAki();
            using var _ = aki;
            // Aki's avatar tapped, the panel's profile button, then the profile's voice chat button; its question answered OK.
            Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
            tap.ButtonAction_play();
            UiListTests.Click(MainMenu.Instance.SimpleOtherPlayerController.transform.Find("Profile"));
            var apply = Showing<ProfilePopup>().transform.Find("BackGround/Buttons/Bar/VoiceChatApply");
            Assert.True(EngineLoop.RunUntil(() => apply.GetComponent<Button>().interactable, 5));
            UiListTests.Click(apply);
            Ok<Common2ButtonPopup>();
            // The user is in a new private channel of the room, told the request went out; Aki's client has the request.
            var manager = PrivateVoiceChatManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => manager.connectionState == ConnectionState.Connected, 5));
            var channel = WebApiServer.VoiceChannels[(1, manager.channelId)];
            Assert.Equal((1, "usr_77"), (channel.type, Assert.Single(channel.members)));
            Ok<PopupCommonOk>();
            var sent = aki.Next(12);
            Assert.Equal(77ul, sent.ReadUInt64());
            sent.ReadUInt64();
            Assert.Equal((ushort)MunObjSync.NearcastType.PRIVATEVOICECHAT_APPLY, sent.ReadUInt16());
            var request = sent.ReadBytes(sent.ReadInt32());
            Assert.Equal(("usr_90", manager.channelId), (Str(request, 66, 64), Str(request, 198, 200)));

            // Aki's client accepts as the app does: it joins the channel (Check) and its voice engine connects to it. Both are listed.
            WebApiServer.Handlers["voice/channel/join"](new WebApiRequest { Form = { ["character_uuid"] = "usr_90", ["account_token"] = "tok90", ["channel_type"] = "1", ["room_id"] = "1", ["channel_id"] = manager.channelId, ["join_mode"] = "1", ["join_max"] = "10" } });
            MMVVEngineManager.Instance.CreateMMVVEngine("Aki", "usr_90", MMVVEngine.UseMode.Sound, null).ConnectToRoom(manager.channelName, "usr_90", (uint)"usr_90".GetHashCode());
            // The menu's voice chat info has turned to the private chat: its plus button shows its list.
            var shown = MainMenu.Instance.transform.Find("VoiceChatInfoManager/Private");
            Assert.True(EngineLoop.RunUntil(() => shown.gameObject.activeInHierarchy, 5));
            UiListTests.Click(shown.Find("Plus"));
            Assert.True(EngineLoop.RunUntil(() => PrivateList().SequenceEqual(new[] { "usr_77", "usr_90" }), 10), string.Join(",", PrivateList()));
            Assert.Equal(new[] { "usr_77", "usr_90" }, channel.members);

            // The list's leave button, its question answered OK: the user has left the channel, Aki stays in it.
            UiListTests.Click(MainMenu.Instance.transform.Find("VoiceChatInfoManager/Private/Leave"));
            Ok<Common2ButtonPopup>();
            Assert.True(EngineLoop.RunUntil(() => manager.connectionState == ConnectionState.Disconnected, 5));
            Assert.Equal(new[] { "usr_90" }, channel.members);
            Assert.True(EngineLoop.RunUntil(() => !MainMenu.Instance.transform.Find("VoiceChatInfoManager/Private").gameObject.activeInHierarchy, 5));
        }

        [Fact]
        public void AnotherPlayersInviteIsTappedAndRejectedOrAcceptedOnTheirProfileAndOnceAcceptedBothAreInTheChannel()
        {
            Microphone.devices = new[] { "mic" };   // there from the start (one plugged in later, the app's device watch restarts on a new clip)
            var (aki, _) = InRoomWithAki();
            using var __ = aki;
            // Aki's client asks the user as the app's voice chat button does: it makes its channel (Force), its voice engine
            // joins it, and the request goes to the user.
            const string channelId = "usr_90-PVC-20261214080000";
            WebApiServer.Handlers["voice/channel/join"](new WebApiRequest { Form = { ["character_uuid"] = "usr_90", ["account_token"] = "tok90", ["channel_type"] = "1", ["room_id"] = "1", ["channel_id"] = channelId, ["join_mode"] = "0", ["join_max"] = "10" } });
            string channelName = MMVVServiceManager.Instance.MakeChannelName("room_0001", channelId);
            var akiVoice = MMVVEngineManager.Instance.CreateMMVVEngine("Aki", "usr_90", MMVVEngine.UseMode.Sound, null);
            akiVoice.ConnectToRoom(channelName, "usr_90", (uint)"usr_90".GetHashCode());
            var request = new byte[398];
            MrsGen.set_str(request, 2, "usr_90", 64);
            MrsGen.set_str(request, 66, "usr_77", 64);
            MrsGen.set_i32(request, 130, 1);
            MrsGen.set_str(request, 134, "room_0001", 64);
            MrsGen.set_str(request, 198, channelId, 200);
            var manager = PrivateVoiceChatManager.Instance;
            Transform Invited()
            {
                // The invite shows Aki; tapped, Aki's profile asks whether to talk.
                aki.Send(10, 77ul, (ushort)MunObjSync.NearcastType.PRIVATEVOICECHAT_APPLY, request);
                Assert.True(EngineLoop.RunUntil(() => manager.getPvciList.Count == 1, 5), Logged());
                var invite = manager.getPvciList[0];
                Assert.Equal("usr_90", invite.transform.Find("Profile/Uuid").GetComponent<Text>().text);
                UiListTests.Click(invite.transform.Find("Button"));
                var bar = Showing<ProfilePopup>().transform.Find("BackGround/Buttons/Bar");
                Assert.Equal((true, true, false), (bar.Find("Accept").gameObject.activeSelf, bar.Find("Reject").gameObject.activeSelf, bar.Find("VoiceChatApply").gameObject.activeSelf));
                return bar;
            }
            // Rejected, the invite goes and the user stays out of the channel; asked again and accepted, the user joins it.
            UiListTests.Click(Invited().Find("Reject"));
            Assert.True(EngineLoop.RunUntil(() => manager.getPvciList.Count == 0, 5));
            Assert.Equal((ConnectionState.Disconnected, "usr_90"), (manager.connectionState, Assert.Single(WebApiServer.VoiceChannels[(1, channelId)].members)));
            UiListTests.Click(Invited().Find("Accept"));
            Assert.True(EngineLoop.RunUntil(() => manager.connectionState == ConnectionState.Connected && manager.channelId == channelId, 5), Logged());
            Assert.Equal(new[] { "usr_90", "usr_77" }, WebApiServer.VoiceChannels[(1, channelId)].members);
            // The invite is gone; the menu's private chat lists both.
            Assert.True(EngineLoop.RunUntil(() => manager.getPvciList.Count == 0, 5));
            var shown = MainMenu.Instance.transform.Find("VoiceChatInfoManager/Private");
            Assert.True(EngineLoop.RunUntil(() => shown.gameObject.activeInHierarchy, 5));
            UiListTests.Click(shown.Find("Plus"));
            Assert.True(EngineLoop.RunUntil(() => PrivateList().SequenceEqual(new[] { "usr_77", "usr_90" }), 10), string.Join(",", PrivateList()));
            // The user's microphone turned on speaks a tone, which Aki's voice engine plays.
            Assert.True(EngineLoop.RunUntil(ComponentTests.MicOn(MMVVServiceManager.Instance), 5));
            ComponentTests.SpeakATone();
            Assert.True(ComponentTests.HearsATone(akiVoice), akiVoice.totalCastReceived + " casts heard");
        }

        static string Logged() { lock (logs) return string.Join("\n", logs.Where(l => l.StartsWith("Exc") || l.StartsWith("Err")).Distinct().Take(8)); }

        static string Str(byte[] data, uint at, uint size) { string text = ""; MrsGen.get_str(data, at, ref text, size); return text; }
    }
}
