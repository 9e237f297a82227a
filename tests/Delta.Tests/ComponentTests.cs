using System;
using System.Linq;
using PelnoTia.VoiceChat;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.SaveData;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using NORMEREL.ReuseScroll;
using Servers;
using cyvevik;
using ImageDistribution;
using VRUIParts;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// 004's components driven on their own: timeline playables, scroll views, VR keyboard, virtual human, voice wrapper and voice chat,
    /// ranking, shared screen viewing, AES.
    /// </summary>
    [Collection("engine")]
    public class ComponentTests : IDisposable
    {
        public ComponentTests() { EngineLoop.Reset(); }
        public void Dispose()
        {
            EngineLoop.Reset();
            WebApiServer.Stop();
            WebApiServer.ChatReply = message => message;
        }

        /// <summary>The state a login leaves: the user's character and token, which every web API call sends.</summary>
        static void LogIn()
        {
            var users = UserInfoManager.Instance;
            EngineLoop.Tick();
            users.UserInfo.SetLoginData(new LoginInfomation { characterUuid = "c-1", accountToken = "t-1" });
        }

        static T Clip<T>(TrackAsset track, double start, double ease = 1) where T : PlayableAsset
        {
            var c = track.CreateClip<T>();
            c.start = start;
            c.duration = 2;
            c.easeInDuration = c.easeOutDuration = ease;
            return (T)c.asset;
        }

        static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        [Fact]
        public void TimelineMixersBlendOverlappingClips()
        {
            var director = new GameObject("timeline").AddComponent<PlayableDirector>();
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            director.playableAsset = timeline;
            var light = new GameObject("light").AddComponent<Light>();
            var fader = new GameObject("fader").AddComponent<Image>();
            var text = new GameObject("text").AddComponent<Text>();
            var mover = new GameObject("mover").transform;
            var end = new GameObject("end").transform;
            end.position = new Vector3(10, 0, 0);

            var lights = timeline.CreateTrack<LightControlTrack>();
            Clip<LightControlClip>(lights, 0).template.intensity = 4;
            Clip<LightControlClip>(lights, 1).template.intensity = 8;
            var fades = timeline.CreateTrack<ScreenFaderTrack>();
            Clip<ScreenFaderClip>(fades, 0).template.color = Color.black;
            Clip<ScreenFaderClip>(fades, 1).template.color = Color.white;
            var texts = timeline.CreateTrack<TextSwitcherTrack>();
            var a = Clip<TextSwitcherClip>(texts, 0).template;
            var b = Clip<TextSwitcherClip>(texts, 1).template;
            (a.text, a.fontSize, b.text, b.fontSize) = ("A", 10, "B", 30);
            var times = timeline.CreateTrack<TimeDilationTrack>();
            Clip<TimeDilationClip>(times, 0).template.timeScale = 0.5f;
            Clip<TimeDilationClip>(times, 1).template.timeScale = 2f;
            var tweens = timeline.CreateTrack<TransformTweenTrack>();
            Clip<TransformTweenClip>(tweens, 0, 0).endLocation.exposedName = "end";
            director.SetReferenceValue("end", end);
            foreach (var (track, target) in new (TrackAsset, UnityEngine.Object)[] { (lights, light), (fades, fader), (texts, text), (tweens, mover) })
                director.SetGenericBinding(track, target);

            director.time = 1.75; // first clips at weight 0.25 (easing out), second at 0.75 (easing in)
            director.Evaluate();
            Assert.Equal(7f, light.intensity, 3);
            Assert.Equal(0.75f, fader.color.r, 3);
            Assert.Equal(("B", 25), (text.text, text.fontSize));
            Assert.Equal(1.625f, Time.timeScale, 3);
            Assert.Equal(8.75f, mover.position.x, 3);

            director.time = 5; // past every clip: the bound objects' own values again
            director.Evaluate();
            Assert.Equal((1f, 1f), (light.intensity, Time.timeScale));
            Assert.Equal(0f, mover.position.x);
        }

        [Fact]
        public void SongTrackPreloadedBeforeItsSongWaitsToStartIt()
        {
            // A live 10 s into its show (its director and start time as its Awake sets them), whose timeline's song track
            // (named for its sub-scene's director, "Song") runs from 0 to 100 s; the sub-scene's bundle served as the SDK
            // uploads it, loaded through the bridge's loader. Preloaded as the live does for a show under way, the song waits to start.
            using var run = new Setup.NewRun();   // a fresh data folder: no bundle of an earlier run cached under the code
            Setup.StartTheWebApi();
            _ = UserInfoManager.Instance;
            EngineLoop.Tick();
            Setup.LogInAFreshAccount();
            WebRequestManager.SetResourceURL(WebApiServer.BaseUrl + "res/");
            WebApiServer.Binaries["bin_song"] = WebApiServer.SealedBundle("bin_song", 0, "Song.unity", "[{\"name\": \"Song\", \"components\": [{\"type\": \"UnityEngine.Playables.PlayableDirector\"}]}]");
            try
            {
                UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(new RoomInfo(), null);
                EngineLoop.RunFrames(1);
                SingletonMonoBehaviour<IW_Bridge>.Instance.Initialize();
                var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                timeline.CreateTrack<LightControlTrack>("Song").CreateClip<LightControlClip>().duration = 100;
                var live = new GameObject("Live", typeof(PlayableDirector), typeof(Delta.SubScene.LiveManager));
                live.GetComponent<PlayableDirector>().playableAsset = timeline;
                var now = Delta.Core.GameTime.GameTimeManager.GetDateTimeByUnixTime(SingletonMonoBehaviour<Delta.Core.GameTime.GameTimeManager>.Instance.GetGameUnixTime());
                Start.Program.SceneValue(live.GetComponent<Delta.SubScene.LiveManager>(), "director", live.GetComponent<PlayableDirector>());
                Start.Program.SceneValue(live.GetComponent<Delta.SubScene.LiveManager>(), "startTime", now.AddSeconds(-10));
                var track = new GameObject("Track").AddComponent<Delta.SubScene.SongTrack>();
                track.transform.SetParent(live.transform);
                Start.Program.SceneValue(track, "sceneId", "bin_song");
                EngineLoop.RunFrames(1);

                var preload = track.Preload(null);
                // the same sub-scene asked for again before the preload has loaded it: both loads end with their callbacks
                UnityEngine.SceneManagement.Scene? again = null;
                var load = Delta.SubScene.SubSceneManager.Instance.Load("bin_song", scene => again = scene);
                Assert.True(EngineLoop.RunUntil(() => preload.IsCompleted && load.IsCompleted, 10), string.Join("\n", EngineLoop.Errors));
                Assert.True(preload.IsCompletedSuccessfully && load.IsCompletedSuccessfully, string.Join("\n", EngineLoop.Errors));
                Assert.True(again?.isLoaded);
                Assert.False(Delta.SubScene.SubSceneManager.Instance.IsLoading);
                Assert.Equal(Delta.SubScene.SongTrack.Phases.StartWait, track.Phase);
            }
            finally { WebApiServer.Binaries.Remove("bin_song"); }
        }

        [Fact]
        public void AesManagerRoundTrip()
        {
            string secret = "{\"volume\":0.5,\"name\":\"テスト\"}";
            string sealedText = AesManager.Encrypt(secret);
            Assert.NotEqual(secret, sealedText);
            Assert.Equal(secret, AesManager.Decrypt(sealedText));
            Assert.ThrowsAny<Exception>(() => AesManager.Decrypt(Convert.ToBase64String(new byte[16])));
        }

        /// <summary>A vertical scroll view 200x300 (inactive until its list component is set) with its content at the top.</summary>
        static ScrollRect ScrollFrame()
        {
            var view = Ui("scroll", null, typeof(ScrollRect));
            view.SetActive(false);
            view.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 300);
            var scroll = view.GetComponent<ScrollRect>();
            scroll.horizontal = false;
            var content = Ui("content", view.transform).GetComponent<RectTransform>();
            content.anchorMin = content.anchorMax = content.pivot = new Vector2(0.5f, 1);
            content.anchoredPosition = Vector2.zero;
            scroll.content = content;
            return scroll;
        }

        static T ListView<T>(ScrollRect scroll, GameObject prefab, params (string, object)[] fields) where T : Component
        {
            var list = scroll.gameObject.AddComponent<T>();
            foreach (var (field, value) in fields.Append(("mBasePrefab", prefab)).Append(("mScrollRect", scroll)).Append(("mPadding", new RectOffset())))
                Start.Program.SceneValue(list, field, value);
            scroll.gameObject.SetActive(true);
            return list;
        }

        [Fact]
        public void ScrollViewsLayOutTheCellsInViewAndReuseThemAsTheyScroll()
        {
            // the grid of the screen share setup popup (from its prefab): cells 426x270, two a row, two rows in view
            var popup = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/Popup/SetupShareScreenPopup"));
            var grid = popup.transform.Find("Grid").GetComponent<ShareScreenGridScrollView>();
            var scroll = grid.GetComponent<ScrollRect>();

            grid.Initialize(Enumerable.Range(0, 20).Select(i => new NodeShareScreenGridScrollData { id = (uint)i }).ToList());
            var cells = scroll.content.GetComponentsInChildren<NodeShareScreen>();
            // ten rows of content; the two rows in view and two more are built, not twenty cells
            Assert.Equal(2700f, scroll.content.sizeDelta.y);
            Assert.Equal(Enumerable.Range(0, 8), cells.Select(c => c.index));
            Assert.Equal(new Vector3(639, -945, 0), cells[7].position);

            scroll.verticalNormalizedPosition = 1f - 675f / 2160f; // down two and a half rows
            var moved = scroll.content.GetComponentsInChildren<NodeShareScreen>();
            Assert.Equal(cells.ToHashSet(), moved.ToHashSet()); // the same eight cells, rebound
            Assert.Equal(Enumerable.Range(4, 8), moved.Select(c => c.index).OrderBy(i => i));
            var last = moved.Single(c => c.index == 11);
            Assert.Same(cells[3], last);
            Assert.Equal(new Vector3(639, -1485, 0), last.position);
            grid.SetSelected(11, true);
            Assert.Equal(new[] { 11 }, moved.Where(c => c.data.selected).Select(c => c.index));

            // the same grid with a top padding of 200: down 480 the rows 1-3 (470-1280) are in view, and still at 560
            popup = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/Popup/SetupShareScreenPopup"));
            grid = popup.transform.Find("Grid").GetComponent<ShareScreenGridScrollView>();
            scroll = grid.GetComponent<ScrollRect>();
            Start.Program.SceneValue(grid, "mPadding", new RectOffset(0, 0, 200, 0));
            grid.Initialize(Enumerable.Range(0, 20).Select(i => new NodeShareScreenGridScrollData { id = (uint)i }).ToList());
            foreach (var down in new[] { 480f, 560f })
            {
                scroll.verticalNormalizedPosition = 1f - down / 2360f;
                Assert.Equal(Enumerable.Range(2, 6), scroll.content.GetComponentsInChildren<NodeShareScreen>().Select(c => c.index).OrderBy(i => i));
            }

            // the variable list: rows 200 wide of the heights their data give
            var row = Ui("row", null, typeof(VariableScrollCell<VariableScrollData>));
            Start.Program.SceneValue(row.GetComponent<VariableScrollCell<VariableScrollData>>(), "mRectTransform", row.GetComponent<RectTransform>());
            scroll = ScrollFrame();
            var list = ListView<VariableScrollView<VariableScrollCell<VariableScrollData>, VariableScrollData>>(scroll, row, ("mFixedCellSize", 200f));
            list.Initialize(new[] { 100f, 250, 50, 100, 200, 100, 150, 50 }.Select(h => new VariableScrollData { size = h }).ToList());
            var rows = scroll.content.GetComponentsInChildren<VariableScrollCell<VariableScrollData>>();
            Assert.Equal(new[] { 0, 1 }, rows.Select(r => r.index)); // 0-100 and 100-350 reach into the 300 in view
            scroll.verticalNormalizedPosition = 1f - 360f / 700f;     // in view: 360-660
            var shown = scroll.content.GetComponentsInChildren<VariableScrollCell<VariableScrollData>>();
            Assert.Equal(new[] { 2, 3, 4 }, shown.Select(r => r.index).OrderBy(i => i));
            Assert.Equal((2, new Vector2(200, 50), new Vector3(100, -375, 0)), (rows[0].index, rows[0].rectTransform.sizeDelta, rows[0].position));
        }

        [Fact]
        public void AvatarPartCellMarksASelectedPartWithTheMarkOfItsSide()
        {
            // A cell of the avatar parts grid with its three marks: normal, left, right.
            var cell = new GameObject("cell").AddComponent<DefaultAvatarScrollCell>();
            var marks = new[] { "uiEquipNormal", "uiEquipLeft", "uiEquipRight" }.Select(f => { var m = new GameObject(f); Start.Program.SceneValue(cell, f, m); return m; }).ToArray();
            bool[] Shown() => marks.Select(m => m.activeSelf).ToArray();

            cell.ChangeMask(new DefaultAvatarScrollData { isSelect = true, name = "Hair A" });
            Assert.Equal(new[] { true, false, false }, Shown());
            cell.ChangeMask(new DefaultAvatarScrollData { isSelect = true, name = "Earring A", isLeftEquipment = true });
            Assert.Equal(new[] { false, true, false }, Shown());
        }

        static void Press(Key key)
        {
            UiColliderBase ui = null;
            UI3DColChecker.ActionUp(ref ui, ref key);
        }

        [Fact]
        public void VrKeyboardTypesIntoItsFieldAndConvertsTheComposition()
        {
            Setup.StartTheWebApi();
            var field = new GameObject("field").AddComponent<InputField>();
            field.text = "ID ";
            string submitted = null;
            field.onSubmit.AddListener(t => submitted = t);
            // the keyboard as the main scene loads it on a VR device
            var keyboard = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("JapaneseEnglishKeyboard"))).GetComponent<UI_Keyboard>();
            keyboard.gameObject.SetActive(false);
            Assert.Same(keyboard, SingletonMonoBehaviour<UI_Keyboard>.Instance);
            var presenter = keyboard.GetComponent<KanjiConvertionPresenter>();
            Key Key(string name) => keyboard.transform.Find("Keys/" + name).GetComponent<Key>();

            keyboard.Activate(field, false); // as UiColliderInputField opens it
            foreach (var key in new[] { "か", "な", "x" }) keyboard.Input(key);
            Press(Key("Backspace"));
            Assert.Equal(("ID かな", "かな"), (field.text, keyboard.Composition));

            Press(Key("Conversion"));
            Assert.True(EngineLoop.RunUntil(() => presenter.candidateButtons[0].gameObject.activeSelf, 10));
            Assert.Equal(new[] { true, true, false }, presenter.candidateButtons.Select(b => b.gameObject.activeSelf));
            Press(presenter.candidateButtons[1].GetComponent<ClickCandidate>());
            Assert.Equal(("ID カナ", ""), (field.text, keyboard.Composition));
            Assert.False(presenter.candidateButtons[0].gameObject.activeSelf);

            Press(Key("Enter"));
            Assert.Equal("ID カナ", submitted);
            Assert.False(keyboard.gameObject.activeSelf);
        }

        [Fact]
        public void VirtualHumanAsksTheChatRelayAndSpeaksTheAnswer()
        {
            Setup.StartTheWebApi();
            LogIn();
            WebApiServer.CharacterPrompts["guide"] = "You are the hall's guide.";
            WebApiServer.ChatReply = message => message.EndsWith("Where am I?") ? "In the hall." : "Pardon?";
            var bot = new GameObject("bot");
            var chat = bot.AddComponent<VirtualHumanChatRequest>();
            var voice = bot.AddComponent<ClientVoiceEngineWebAPI>();
            string answer = null;
            AudioClip spoken = null;
            // as DF2ClientDelta joins them: the chat's answer is spoken by the voice engine
            chat.GetChatResponse += text => { answer = text; voice.GetVoiceAudioClip(text, VoiceEngine.AzureTTS, bot.GetComponent<MonoBehaviour>()); };
            voice.SetRespAudioClipVE += clip => spoken = clip;

            chat.Initialize("[guide]");
            Assert.True(EngineLoop.RunUntil(() => WebRequestManager.Instance.JsonText?.Contains("listCharacterPrompt") == true, 10));
            chat.RequestChat("Where am I?");
            Assert.True(EngineLoop.RunUntil(() => spoken != null, 10));
            Assert.Equal("In the hall.", answer);
            Assert.Equal((16000, 12 * 1600), (spoken.frequency, spoken.samples)); // 0.1 s a character
            var asked = WebApiServer.Received.Single(r => r.Api == "morika_talk/get_text")["messages"];
            Assert.Contains("You are the hall's guide.", asked);

            // Asked before its prompt has come: the conversation sent opens with the chat's own persona.
            var early = new GameObject("early").AddComponent<VirtualHumanChatRequest>();
            early.GetChatResponse += text => { };
            early.Initialize("[guide]");
            early.RequestChat("Where am I?");
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Count(r => r.Api == "morika_talk/get_text") == 2, 10));
            var sent = System.Text.Json.JsonDocument.Parse(WebApiServer.Received.Last(r => r.Api == "morika_talk/get_text")["messages"]).RootElement;
            Assert.Equal("system", sent[0].GetProperty("role").GetString());

            string talked = null;
            var talker = bot.AddComponent<ClientGeneralTalker>();
            talker.GetRespGT = text => talked = text;
            talker.GeneralTalkerDeltaAPI("Where am I?");
            Assert.True(EngineLoop.RunUntil(() => talked != null, 10));
            Assert.Contains("In the hall.", talked);
        }

        [Fact]
        public void VirtualHumanApologisesAndStaysSilentWhenTheRelaysFail()
        {
            Setup.StartTheWebApi();
            LogIn();
            WebApiServer.CharacterPrompts["guide"] = "You are the hall's guide.";
            WebApiServer.Errors["morika_talk/get_text"] = new WebApiError(503, "model busy");
            WebApiServer.Errors["azuretts/get"] = new WebApiError(503, "voice busy");
            var bot = new GameObject("bot");
            var chat = bot.AddComponent<VirtualHumanChatRequest>();
            var voice = bot.AddComponent<ClientVoiceEngineWebAPI>();
            string answer = null;
            bool spoken = false;
            AudioClip clip = null;
            chat.GetChatResponse += text => answer = text;
            voice.SetRespAudioClipVE += c => { spoken = true; clip = c; };

            chat.Initialize("[guide]");
            Assert.True(EngineLoop.RunUntil(() => WebRequestManager.Instance.JsonText?.Contains("listCharacterPrompt") == true, 10));
            chat.RequestChat("Where am I?");
            Assert.True(EngineLoop.RunUntil(() => answer != null, 10));
            Assert.Equal("すみません、適切な返答を思いつきませんでした。", answer);
            voice.GetVoiceAudioClip(answer, VoiceEngine.AzureTTS, voice);
            Assert.True(EngineLoop.RunUntil(() => spoken, 10));
            Assert.Null(clip);
        }

        class Listener : IVoiceTarget { public bool IsLocal { get; set; } public NormerelPlayer TargetPlayer { get; set; } }

        static NormerelVoiceWrapper Voice(bool local)
        {
            // a user's object as the network player manager makes it, with its voice
            var voice = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Mun/munobj vc"))).GetComponent<NormerelVoiceWrapper>();
            voice.VoiceTarget = new Listener { IsLocal = local, TargetPlayer = new NormerelPlayer { ID = local ? 1 : 2 } };
            EngineLoop.Tick();
            return voice;
        }

        /// <summary>The user's microphone as the options set it (device, sensitivity 50) and the mic button turns it on; true once it is on.</summary>
        internal static Func<bool> MicOn(MMVVServiceManager service)
        {
            bool on = false;
            service.SetMicDeviceChange("mic", true, () => on = true);
            service.SetMicLevel(0.5f);
            service.SetMicIsMute(false);
            return () => on;
        }

        /// <summary>The microphone hears a 440 Hz tone.</summary>
        internal static void SpeakATone()
        {
            var clip = MMVVEngine.GetAudioClip();
            clip.SetData(Enumerable.Range(0, clip.samples).Select(i => 0.3f * Mathf.Sin(2 * Mathf.PI * 440 * i / clip.frequency)).ToArray(), 0);
        }

        /// <summary>Whether the engine plays the 440 Hz tone spoken: 0.1 s of its output (read once 0.2 s more has come) has most of its power at 440 Hz.</summary>
        internal static bool HearsATone(MMVVEngine l)
        {
            uint seen = 0;
            return EngineLoop.RunUntil(() =>
            {
                if (l.totalCastReceived < seen + 5) return false;
                seen = l.totalCastReceived;
                var heard = new float[AudioSettings.outputSampleRate / 10];
                l.ReadMixedPlaybackSamples(heard, 1);
                double w = 2 * Math.PI * 440 / AudioSettings.outputSampleRate, re = heard.Select((v, i) => v * Math.Cos(w * i)).Sum(), im = heard.Select((v, i) => v * Math.Sin(w * i)).Sum();
                return heard.Max() > 0.05f && 2 * (re * re + im * im) / heard.Length > 0.5 * heard.Sum(v => v * v);
            }, 10);
        }

        [Fact]
        public void VoiceWrapperRelaysFramesNormalChatRelaysAToneAndTheMicTestReachesTheVoiceServer()
        {
            EngineLoop.TimeStep = 0.02f;
            NormerelMicrophone.MicrophoneDeviceName = null;
            Microphone.devices = new[] { "mic" };
            var tx = Voice(true);
            var rx = Voice(false);
            int frames = 0;
            tx.onSendVoice = (who, to, ids, reliable, encrypt, header, data, size) => { frames++; rx.OnRecievedVoice(header, data, size); };
            var mic = tx.GetAudioClip(); // a tone of amplitude 0.1: RMS 0.0707, 17 dB over 0.01
            mic.SetData(Enumerable.Range(0, mic.samples).Select(i => 0.1f * Mathf.Sin(2 * Mathf.PI * 400 * i / 16000f)).ToArray(), 0);
            Assert.True(EngineLoop.RunUntil(() => rx.StreamingPlayer.isPlaying)); // the receiver plays what was sent
            Assert.True(frames > 0 && rx.RemainSamples > 0);
            Assert.Equal(17f, tx.MicVolume, 0);

            Setup.StartTheVoiceServer();
            try
            {
                // c-1 speaks a 440 Hz tone in the normal chat channel; c-2 and c-3 (engines of their own) listen in it
                AppConfig.VoiceChatEnabled = true;
                LogIn();
                var service = MMVVServiceManager.Instance;
                EngineLoop.Tick();
                Assert.True(service.Login("c-1", "room-1"));
                var micOn = MicOn(service);
                NormalVoiceChatManager.Instance.WorldJoinSetUp();
                string channel = service.MakeChannelName("Normal");
                var listeners = new[] { "c-2", "c-3" }.Select(id => MMVVEngineManager.Instance.CreateMMVVEngine("Normal", id, MMVVEngine.UseMode.Sound, null)).ToArray();
                listeners[0].ConnectToRoom(channel, "c-2", 2);
                listeners[1].ConnectToRoom(channel, "c-3", 3);
                Assert.True(EngineLoop.RunUntil(() => VoiceServer.Joined.Where(u => u.room == channel).Select(u => u.appStrId).Distinct().Count() == 3 && micOn(), 10));
                SpeakATone();
                foreach (var l in listeners)
                    Assert.True(HearsATone(l));

                // the virtual human's voice input records what c-1 says (as its push-to-talk turns recognition on, then reads it): the tone, without silent gaps
                MMVVEngineManager.Instance.voiceRecognitionEnabled = true;
                float until = Time.time + 0.5f;
                EngineLoop.RunUntil(() => Time.time >= until);
                MMVVEngineManager.Instance.voiceRecognitionEnabled = false;
                var recorded = MMVVEngineManager.Instance.GetVoiceRecognitionBuffer();
                var pcm = Enumerable.Range(0, recorded.Length / 2).Select(i => BitConverter.ToInt16(recorded, i * 2)).ToArray();
                Assert.True(pcm.Length > 0 && pcm.Count(s => s == 0) < pcm.Length / 10, pcm.Count(s => s == 0) + " of " + pcm.Length + " silent");

                // the options' microphone test button (the options page from its prefab; no room entered): its engine names the
                // code's own server, and its connection reaches the voice server stand-in
                var option = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/PileUp/Option"));
                EngineLoop.Tick();
                UiListTests.Click(option.transform.Find("OptionMenu/Content/snd_SoundTest"));
                Assert.True(EngineLoop.RunUntil(() => service.IsConnected(MMVVServiceManager.ConnectionType.Echo), 10));
                Assert.Contains(VoiceServer.Joined, u => u.room == service.MakeChannelName("echo"));
                Assert.Equal("203.0.113.10", service.GetMMVVEngine(MMVVServiceManager.ConnectionType.Echo).sendConnectionInfo.currentIpAddress);
            }
            finally
            {
                EngineLoop.Reset(); // logs the voice engine out while voice chat is still on
                AppConfig.VoiceChatEnabled = false;
                VoiceServer.Stop();
            }
        }

        [Fact]
        public void RankingActionShowsTheRankingTheApiAnswers()
        {
            Setup.StartTheWebApi();
            LogIn();
            UserInfoManager.Instance.eventTicketInfo = new EventTicketInfo { eventId = 7 };
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(new RoomInfo { roomId = 3 });
            WebApiServer.Rankings["7/3/score"] = new[]
            {
                new WebApiServer.RankingEntry { CharacterUuid = "c-2", Name = "Bo", Point = 20 },
                new WebApiServer.RankingEntry { CharacterUuid = "c-1", Name = "Me", Point = 5 },
                new WebApiServer.RankingEntry { CharacterUuid = "c-3", Name = "Al", Point = 30 },
                new WebApiServer.RankingEntry { CharacterUuid = "c-4", Name = "Cy", Point = 20 },
            };
            int worldPort = WorldServer.Start(0);
            try
            {
                // in the world: joined on the world server, the popup host up as AppStarter makes it
                WorldServer.Allow(1, 5, 9);
                var client = IWClient.Instance;
                client.ConnectServer(new[] { new PortData(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, (ushort)worldPort) }, "127.0.0.1", 2000);
                Assert.True(EngineLoop.RunUntil(() => client.isConnect));
                client.Join(1, 5, 9, 0, 64);
                Assert.True(EngineLoop.RunUntil(() => client.inRoom));
                Setup.PopupsAndThumbnails();

                // the world's gimmick: a ranking and the action that shows it
                var world = new GameObject("world");
                var ranking = world.AddComponent<IW_SaveRanking>();
                Start.Program.SceneValue(ranking, "rankingKey_", "score");
                var gimmick = world.AddComponent<IW_GimmickBase>();
                var show = world.AddComponent<IW_GimmickAction_SaveDataRanking>();
                Start.Program.SceneValue(show, "rankType_", IW_GimmickAction_SaveDataRanking.RankingType.Update);
                Start.Program.SceneValue(show, "saveRanking_", ranking);
                SingletonMonoBehaviour<IW_Bridge>.Instance.Initialize(); // the world's bridge, as MainScene starts it
                var bridge = IW_BridgeGimmick.instance;
                bridge.OnSetupExec(world, new[] { world });

                Assert.True(bridge.ExecuteTriggerEntry(gimmick, new IW_GimmickActionCluster[] { show }));
                Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<RankingWindow>()?.titleText.text == "score", 10));
                var window = UnityEngine.Object.FindObjectOfType<RankingWindow>();
                Assert.Equal(new[] { "1  Al  30", "2  Bo  20", "2  Cy  20", "4  Me  5" },
                    window.content.GetComponentsInChildren<RankingIcon>().Select(i => i.boothText.text));
                Assert.Equal("4  Me  5", window.myselfIcon.GetComponent<RankingIcon>().boothText.text);
                Assert.True(window.myselfIcon.activeSelf);
            }
            finally
            {
                EngineLoop.Reset();
                WorldServer.Stop();
            }
        }

        [Fact]
        public void ADefaultAvatarSaveSendsTheDataIdsTheOwnedPartsListGivesItsParts()
        {
            // The parts the player owns (default_avatar/list): hair mst 3 as data 103, tops mst 7 as data 107, a left ear
            // accessory mst 12 as data 112; a slot wearing them saved with that list.
            Setup.StartTheWebApi();
            LogIn();
            DefaultAvatarContainer.List.PartsData[] Owned(int data, int mst) => new[] { new DefaultAvatarContainer.List.PartsData { dataAvatarPartsId = data, mstAvatarPartsId = mst } };
            var none = new DefaultAvatarContainer.List.PartsData[0];
            var list = new DefaultAvatarContainer.List.PartsList
            {
                hairList = Owned(103, 3), faceList = none, topsList = Owned(107, 7), bottomsList = none, socksList = none, shoesList = none, accessoryHeadList = none,
                accessoryFaceList = none, accessoryChestList = none, accessoryBackList = none, accessoryArmList = none, accessoryEarList = Owned(112, 12), facePaintList = none,
            };
            var avatar = new DefaultAvatarContainer.Data { mstAvatarPartsHairId = 3, mstAvatarPartsTopsId = 7, mstAvatarPartsAccessoryLeftEarId = 12 };
            DefaultAvatarContainer.Save.Request(new[] { new DefaultAvatarContainer.SlotInfo { slotNo = 1, defaultAvatar = avatar } }, list, () => { });
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api == "default_avatar/save"), 10));

            var sent = System.Text.Json.JsonDocument.Parse(WebApiServer.Received.Single(r => r.Api == "default_avatar/save")["slot_info"]).RootElement[0].GetProperty("defaultAvatar");
            int Sent(string name) => sent.GetProperty(name).GetInt32();
            Assert.Equal((103, 107, 112), (Sent("dataAvatarPartsHairId"), Sent("dataAvatarPartsTopsId"), Sent("dataAvatarPartsAccessoryLeftEarId")));
            // and the stock fields carry the worn parts' mst IDs
            Assert.Equal((7, 12), (Sent("mstAvatarPartsTopsId"), Sent("mstAvatarPartsAccessoryLeftEarId")));
        }

        [Fact]
        public void SharedScreenViewerJoinsTheShareRoomAndReceivesTheSharersFrames()
        {
            int port = Setup.StartTheVoiceServer();
            try
            {
                AppConfig.VoiceChatEnabled = true;
                LogIn();
                var service = MMVVServiceManager.Instance;
                var sharing = ImageDistributionServiceManager.Instance;
                SingletonMonoBehaviour<IW_Bridge>.Instance.Initialize(); // the world's bridge, as MainScene starts it
                EngineLoop.Tick();
                Assert.True(service.Login("c-1", "room-1"));
                sharing.WorldJoinSetUp();
                EngineLoop.Tick();   // the image distribution manager starts (its worker thread, paused until a share is set up)
                // as the room's allow answer sets it: the share camera relay's address
                var relay = new[,] { { new ServerInfo("127.0.0.1", (ushort)port, Mrs3.MrsConnectionType.TCP) } };
                service.SetServerInfos(MMVVServiceManager.ConnectionType.WebCameraForShare, relay);

                // a screen in the world shows what user c-2 shares
                var screen = new GameObject("screen", typeof(RectTransform), typeof(Image), typeof(AspectRatioFitter));
                sharing.PlayShareMonitorScreenReceiver("c-2", screen, 64, 36, false);
                Assert.True(EngineLoop.RunUntil(() => VoiceServer.Joined.Count == 1, 10));
                string room = VoiceServer.Joined[0].room;
                Assert.StartsWith(service.MakeChannelName("WebCameraForShare+"), room);

                // c-2's client encodes its screen (left half red, right half blue) and casts the frames into that room
                var sharer = MMVVEngineManager.Instance.CreateMMVVEngine("WebCameraForShare", "c-2", MMVVEngine.UseMode.Video, relay);
                sharer.ConnectToRoom(room, "c-2", (uint)"c-2".GetHashCode());
                Assert.True(EngineLoop.RunUntil(() => sharer.CompareState(MMVVEngine.State.JOIN_SUCCESS), 10));
                var picture = new Texture2D(64, 36, TextureFormat.RGBA32, false);
                picture.SetPixels32(Enumerable.Range(0, 64 * 36).Select(i => i % 64 < 32 ? new Color32(200, 40, 60, 255) : new Color32(30, 60, 210, 255)).ToArray());
                var cast = new CastController();
                cast.Initialize(CastController.UseMode.Share, false, new Vector2Int(64, 36), 500);
                cast.SetTexture(picture);
                cast.mmvvEngine = sharer;
                cast.encodeEnabled = true;
                for (int i = 0; i < 60; i++) cast.Encode();   // the encoder holds its first frames back
                Assert.True(cast.castCounter > 5);

                // the viewer decodes them into the screen's texture: the sharer's picture
                Assert.True(EngineLoop.RunUntil(() => ImageDistributionManager.Instance.GetForShareViewingController((uint)"c-2".GetHashCode())?.decodeCounter > 0
                    && ((Color32)screen.GetComponent<Image>().sprite.texture.GetPixel(16, 18)).r > 100, 10));
                var texture = screen.GetComponent<Image>().sprite.texture;
                Assert.Equal((64, 36), (texture.width, texture.height));
                Assert.Equal(64f / 36f, screen.GetComponent<AspectRatioFitter>().aspectRatio, 3);
                Color32 left = texture.GetPixel(16, 18), right = texture.GetPixel(48, 18);
                Assert.All(new[] { (left.r, 200), (left.g, 40), (left.b, 60), (right.r, 30), (right.g, 60), (right.b, 210) }, c => Assert.InRange(c.Item1, c.Item2 - 16, c.Item2 + 16));
                Assert.Empty(EngineLoop.Errors);

                // in a room, the viewer's connection to the relay is lost: the periodic check joins it again, still as the screen share
                RoomInfoManager.Instance.roomInfo = new RoomInfo();
                string alias = ((uint)"c-2".GetHashCode()).GetHashCode().ToString("X8");
                service.Disconnect(MMVVServiceManager.ConnectionType.WebCameraForShare, alias);
                Assert.False(service.IsConnected(MMVVServiceManager.ConnectionType.WebCameraForShare, alias));
                Assert.True(EngineLoop.RunUntil(() => service.IsConnected(MMVVServiceManager.ConnectionType.WebCameraForShare, alias) && VoiceServer.Joined.Count(j => j.room == room) == 2, 10));
                Assert.True(sharing.IsShareMonitorScreenReceiverEnabled(screen));
                cast.Destroy();
            }
            finally
            {
                EngineLoop.Reset(); // logs the voice engine out while voice chat is still on
                AppConfig.VoiceChatEnabled = false;
                VoiceServer.Stop();
            }
        }
    }
}
