using System;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using ImageDistribution;
using IwSdk.Component.Gimmick.Gadget;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The room's video panels (VideoSelector against the web API's monitors and the world server's pushes) and the
    /// screen-share setup popup, driven through their own controllers.
    /// </summary>
    [Collection("engine")]
    public class UiVideoTests : IDisposable
    {
        readonly DeviceTypeManager.Device startDevice = AppStarter.device;

        public UiVideoTests()
        {
            EngineLoop.Reset();
            AppStarter.device = DeviceTypeManager.Device.Pc;   // its rig: the camera a tap on a screen is seen through
            Setup.StartTheWebApi();
            UserInfoManager.Instance.enabled = true;
            UserInfoManager.Instance.name = "UserInfoManager";
            EngineLoop.Tick();
            Setup.LogInAFreshAccount();
            Setup.PopupsAndThumbnails();
            EngineLoop.RunFrames(2);
        }

        public void Dispose()
        {
            if (IWClient.InstanceExist) IWClient.Instance.Disconnect();
            Input.ResetInputAxes();
            Input.mousePosition = Vector3.zero;
            WebApiServer.VideoMonitors.Clear();
            VideoSelector.PlayersEx.Clear();
            (VideoSelector.vmp, VideoSelector.tmpScreen, VideoSelector.fullsizeScreen, VideoSelector.daemon) = (null, null, null, null);
            (SL.Screen_Capture.Monitors, SL.Screen_Capture.Windows) = (new SL.Screen_Capture.Monitor[0], new SL.Screen_Capture.Window[0]);
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            AppStarter.device = startDevice;
        }

        [Fact]
        public void VideoPanelsTakeTheRoomsMonitorsAndPlayTheirUrlsOnEntryOrWhenTheRoomPlaysThem()
        {
            // What the screens' coroutines throw is only logged.
            var thrown = new System.Collections.Generic.List<string>();
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception && stack.Contains("VideoSelector")) thrown.Add(message); };
            Application.logMessageReceived += log;
            // In room 5 (world 5 of the world server), which has an on-demand and a live monitor and one no panel shows.
            int port = WorldServer.Start(0);
            WorldServer.Allow(5, 7, 11);
            IWClient.Instance.ConnectServer(new[] { new PortData(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, (ushort)port) }, "127.0.0.1", 2000);
            Assert.True(EngineLoop.RunUntil(() => IWClient.Instance.isConnect, 5));
            IWClient.Instance.Join(5, 7, 11, 0, 64);
            Assert.True(EngineLoop.RunUntil(() => IWClient.Instance.inRoom, 5));
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(new RoomInfo { roomId = 5 });
            UserInfoManager.Instance.eventTicketInfo = new EventTicketInfo();
            MoveManager.Instance.MoveSimulateObjInstance();
            WebApiServer.VideoMonitors.AddRange(new[] {
                new WebApiServer.VideoMonitor { roomId = 5, monitorId = "mon_a", streamType = 1, windowsUrl = "http://127.0.0.1/a.mp4" },
                new WebApiServer.VideoMonitor { roomId = 5, monitorId = "mon_b", streamType = 0, windowsUrl = "http://127.0.0.1/b.m3u8" },
                new WebApiServer.VideoMonitor { roomId = 5, monitorId = "mon_c", streamType = 1, windowsUrl = "http://127.0.0.1/c.mp4" } });

            // A panel the gimmick settings made a video panel (as ChangeWildcardToADVPro does) and a screen the world
            // holds (the player over a child "Screen" taps can hit), then the world's start.
            var bridge = SingletonMonoBehaviour<IW_Bridge>.Instance;
            bridge.Initialize();
            EngineLoop.RunFrames(1);
            var thumbnail = new GameObject("Panel").AddComponent<IW_Thumbnail>();
            var panel = thumbnail.gameObject.AddComponent<IW_WebVideoPlayer>();
            var mesh = new GameObject("WebVideoScreen");
            mesh.transform.SetParent(thumbnail.transform);
            panel.SetMonitorMesh(mesh.AddComponent<MeshRenderer>());
            panel.SetMonitorName("mon_a");
            panel.AutoPlay = true;
            VideoSelector.SetVideoLoop("mon_a", false);
            var stage = new GameObject("Stage").AddComponent<IW_WebVideoPlayer>();
            stage.SetMonitorName("mon_b");
            var screen = new GameObject("Screen");
            screen.transform.SetParent(stage.transform);
            screen.AddComponent<MeshRenderer>();
            screen.AddComponent<BoxCollider>();
            stage.transform.position = new Vector3(0, 0, 5);
            bridge.BridgeGimmick.WebVideoPlayerList.AddRange(new[] { panel, stage });
            bridge.videoSelectorInitCoroutine = bridge.StartCoroutine(VideoSelector.main(bridge));
            Assert.True(EngineLoop.RunUntil(() => bridge.isEndMonitorSearch, 5));
            Assert.Equal(new[] { "mon_a", "mon_b" }, VideoSelector.PlayersEx.Keys.OrderBy(k => k));

            // Entering the on-demand panel's area plays its URL there for this user alone.
            bridge.BridgeGimmick.StartPlayVideoSetup(panel);
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.GetUMP("mon_a")?.IsPlaying() == true, 5));
            Assert.Equal("http://127.0.0.1/a.mp4", VideoSelector.GetUMP("mon_a").MediaPath);
            Assert.Same(VideoSelector.GetUMP("mon_a"), VideoSelector.PlayersEx["mon_a"].screen.Player);

            // The live one waits for the room: entering asks its status (stopped), a play goes to the server, whose
            // word to the room starts it on the screen.
            bridge.BridgeGimmick.StartPlayVideoSetup(stage);
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api == "monitor/status"), 5));
            EngineLoop.RunFrames(5);
            Assert.Null(VideoSelector.GetUMP("mon_b"));
            VideoSelector.OnPlay("mon_b", false);
            VideoSelector.LateUpdate();     // as MainScene does each frame
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.GetUMP("mon_b")?.IsPlaying() == true, 5));
            var live = VideoSelector.GetUMP("mon_b");
            Assert.Equal("http://127.0.0.1/b.m3u8", live.MediaPath);

            // A tap on the playing screen takes its player full screen and holds movement; the exit puts it back.
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.Tick();
            Input.SetKey(KeyCode.Mouse0, false);
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.fullsizeScreen != null, 5));
            Assert.Same(live, VideoSelector.fullsizeScreen.GetComponentInChildren<RenderHeads.Media.AVProVideo.DisplayUGUI>().Player);
            Assert.Null(VideoSelector.PlayersEx["mon_b"].screen.Player);
            Assert.True(MoveController.Instance.EnableControlStacker.Contains("VideoSelector"));
            EngineLoop.RunFrames(1);
            System.Threading.Thread.Sleep(350);     // the exit ignores taps in its first 300 ms
            VideoSelector.fullsizeScreen.transform.Find("Exit").GetComponent<Button>().onClick.Invoke();
            Assert.Null(VideoSelector.fullsizeScreen);
            Assert.Same(live, VideoSelector.PlayersEx["mon_b"].screen.Player);
            Assert.False(MoveController.Instance.EnableControlStacker.Contains("VideoSelector"));

            // A stop goes the same way and takes its player away; the local one plays on.
            VideoSelector.OnStop("mon_b", false);
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.GetUMP("mon_b") == null, 5));
            Assert.True(VideoSelector.GetUMP("mon_a").IsPlaying());

            // The room's word on a monitor no panel shows, or on one whose player is gone, is let be.
            foreach (var (status, monitor) in new[] { (1, "mon_c"), (2, "mon_c"), (0, "mon_c"), (2, "mon_b") })
                WorldServer.PushWorldMessage(5, 2, "{\"room_id\": 5, \"status\": " + status + ", \"monitor_name\": \"" + monitor + "\"}");

            // Played and full screen again, the stage goes back to its screen when the room reloads the panel's monitor.
            VideoSelector.OnPlay("mon_b", false);
            VideoSelector.LateUpdate();
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.GetUMP("mon_b")?.IsPlaying() == true, 5));
            live = VideoSelector.GetUMP("mon_b");
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.Tick();
            Input.SetKey(KeyCode.Mouse0, false);
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.fullsizeScreen != null, 5));
            WorldServer.PushWorldMessage(5, 0, "{\"monitor_name\": \"mon_a\", \"stream_type\": 1, \"windows_url\": \"http://127.0.0.1/a.mp4\"}");
            Assert.True(EngineLoop.RunUntil(() => VideoSelector.fullsizeScreen == null, 5));
            Assert.Same(live, VideoSelector.PlayersEx["mon_b"].screen.Player);
            Assert.False(VideoSelector.PlayersEx["mon_b"].FullScreen);
            Application.logMessageReceived -= log;
            Assert.Empty(thrown);
        }

        [Fact]
        public void ScreenShareSetupOffersNoScreenWithoutADisplayAndPreviewsTheScreensAndWindowsStillOpenWithOne()
        {
            // The share picker's screen share opens the setup, which captures the monitors, then the windows, for its
            // previews; this machine has none, so nothing can be picked and OK stays off.
            ImageDistributionServiceManager.Instance.PlayShareWebCamSender(new GameObject("Viewing"), 500);
            var picker = (SelectShareContentPopup)PopupManager.Instance.GetPopup();
            Assert.True(EngineLoop.RunUntil(() => picker.phase == PopupBase.Phase.View, 5));
            UiListTests.Click(picker.transform.Find("Button2"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is SetupShareScreenPopup s && s.phase == PopupBase.Phase.View, 5));
            var setup = (SetupShareScreenPopup)PopupManager.Instance.GetPopup();
            Assert.True(MoveController.Instance.EnableControlStacker.Contains("SetupShareScreenPopup"));
            EngineLoop.RunFrames(5);
            Assert.Equal(0, setup.transform.Find("Grid/Content").childCount);
            Assert.False(setup.transform.Find("Button1").GetComponent<Button>().interactable);

            UiListTests.Click(setup.transform.Find("Button2"));
            Assert.False(MoveController.Instance.EnableControlStacker.Contains("SetupShareScreenPopup"));
            Assert.True(EngineLoop.RunUntil(() => !setup, 5));
            Assert.Empty(EngineLoop.Errors);

            // Two monitors and two windows, the second of each gone (unplugged, closed) once the setup has listed them:
            // the previews end with the screen and the window still there, and a cell picked while they load gets OK on;
            // a gone one's cell, with no preview, does not.
            var editor = new SL.Screen_Capture.Window { Handle = 11, Name = "Editor", Size = new SL.Screen_Capture.Point { x = 32, y = 24 } };
            var display = new SL.Screen_Capture.Monitor { Id = 1, Name = "DISPLAY1", Width = 64, Height = 36 };
            SL.Screen_Capture.Monitors = new[] { display, new SL.Screen_Capture.Monitor { Id = 2, Index = 1, Name = "DISPLAY2", Width = 64, Height = 36 } };
            SL.Screen_Capture.Windows = new[] { editor, new SL.Screen_Capture.Window { Handle = 12, Name = "Player", Size = new SL.Screen_Capture.Point { x = 32, y = 24 } } };
            ImageDistributionServiceManager.Instance.PlayShareWebCamSender(new GameObject("Viewing"), 500);
            picker = (SelectShareContentPopup)PopupManager.Instance.GetPopup();
            Assert.True(EngineLoop.RunUntil(() => picker.phase == PopupBase.Phase.View, 5));
            UiListTests.Click(picker.transform.Find("Button2"));
            (SL.Screen_Capture.Monitors, SL.Screen_Capture.Windows) = (new[] { display }, new[] { editor });
            setup = (SetupShareScreenPopup)PopupManager.Instance.GetPopup();
            var cells = setup.transform.Find("Grid/Content").GetComponentsInChildren<NodeShareScreen>().OrderBy(c => c.index).ToArray();
            Assert.Equal(4, cells.Length);
            UiAccountTests.Click(cells[1]);
            var ok = setup.transform.Find("Button1").GetComponent<Button>();
            Assert.True(EngineLoop.RunUntil(() => ok.interactable, 5));
            Assert.Equal(new[] { "画面 1", "Editor", "", "" }, cells.Select(c => c.transform.Find("Title").GetComponent<Text>().text));
            UiAccountTests.Click(cells[2]);
            Assert.False(ok.interactable);
            UiAccountTests.Click(cells[1]);
            Assert.True(ok.interactable);
            UiListTests.Click(setup.transform.Find("Button2"));
            Assert.True(EngineLoop.RunUntil(() => !setup, 5));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
