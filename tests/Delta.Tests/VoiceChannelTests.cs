using System;
using System.Linq;
using Delta.Avatar;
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
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>Issue 28's screens: the click blocker, the network test inquiry, the log menu, the virtual human by voice, private voice chat.</summary>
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
            run.Dispose();
        }

        [Fact]
        public void TheClickBlockersFrontScreenIsUpWhileTheRoomJoinLoadsAndDownAfter()
        {
            NetWebTests.LogIn();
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
            UiaTests.Click(PopupManager.Instance.GetPopup().transform.Find("ServiceCheck"));
            UiaTests.Click(PopupManager.Instance.GetPopup().transform.Find("Ok"));
            return TitleUi.Instance;
        }

        static T Showing<T>() where T : PopupBase
        {
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<T>() is T p && p.phase == PopupBase.Phase.View, 20), typeof(T).Name + ": " + PopupManager.Instance.GetPopup() + PopupManager.Instance.GetPopup()?.transform.Find("Body")?.GetComponent<Text>().text + string.Join("\n", logs.Where(l => l.StartsWith("Exception") && !l.Contains("AttentionManager") && !l.Contains("NetworkAntenna") && !l.Contains("LoadManager")).Distinct().TakeLast(3)));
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
            UiaTests.Click(failed.transform.Find("Button2"));
            Assert.True(EngineLoop.RunUntil(() => !failed, 5));
            UiaTests.Click(serverTest.transform);
            Assert.True(connect.gameObject.activeSelf && !serverTest.activeSelf);
            UiaTests.Click(Showing<AutoTestFailedPopup>().transform.Find("Button3"));
            Assert.True(EngineLoop.RunUntil(() => title.startLoginButton.activeSelf && !connect.gameObject.activeSelf && !serverTest.activeSelf, 5));

            // The title's network test: its result offers the mail inquiry, which sends the test's log with the address typed.
            UiaTests.Click(title.transform.Find("NetworkTest"));
            UiaTests.Click(Showing<TestStartPopup>().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<NetworkTestPopup>() != null, 5));
            var content = UnityEngine.Object.FindObjectOfType<NetworkTestPopup>().transform.Find("Scroll/Viewport/Content");
            Button Mail() => content.GetComponentsInChildren<Button>().FirstOrDefault(b => b.GetComponentInChildren<Text>().text == "メールでのお問い合わせ");
            Assert.True(EngineLoop.RunUntil(() => Mail() != null, 30));
            UiaTests.Click(Mail());
            var inquiry = Showing<InquiryTestPopup>();
            Assert.Contains("Api", inquiry.transform.Find("Log").GetComponent<Text>().text);
            inquiry.mailAddress.text = "me@example.com";
            EngineLoop.RunFrames(1);
            UiaTests.Click(inquiry.transform.Find("Button1"));
            var sent = Showing<PopupCommonOk>();
            Assert.True("お問い合わせを送信しました。" == sent.transform.Find("Body").GetComponent<Text>().text, string.Join("\n", EngineLoop.Errors) + string.Join("\n", logs.Where(l => l.StartsWith("Exc") || l.StartsWith("Err"))));
            var (mail, log) = Assert.Single(WebApiServer.Inquiries);
            Assert.Equal("me@example.com", mail);
            Assert.Contains("Api", log);
            Assert.DoesNotContain(EngineLoop.Errors, e => e is NullReferenceException);
        }

        [Fact]
        public void APickedUpChatItemOpensTheLogMenuWhoseReleaseDropsIt()
        {
            NetWebTests.LogIn();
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
    }
}
