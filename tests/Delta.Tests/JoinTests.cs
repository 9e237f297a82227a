using System;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>Entering a world room the way the app does: RoomManager.Join against the web API and world server stand-ins.</summary>
    [Collection("engine")]
    public class JoinTests : IDisposable
    {
        readonly DeviceTypeManager.Device device = AppStarter.device;
        readonly bool footPos = IKController.updateFootPosEnabled;

        public JoinTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // The join's statics: its guard, its gimmick count hook and the gimmick start time it cleared, the foot IK it paused.
            RoomManager.Reset();
            IWClient.OnEntityQuery = null;
            IWTime.SetGimmickInitTime(true);
            IKController.updateFootPosEnabled = footPos;
            IWClient.OnConnect = IWClient.OnConnectionNotFound = IWClient.OnInvalidDisconnected = null;
            IWClient.OnRecconectTry = null;
            EngineLoop.Reset();
            AppConfig.VoiceChatEnabled = false;
            VoiceServer.Stop();
            WorldServer.Stop();
            WebApiServer.Stop();
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid == "usr_78");
            AppStarter.device = device;
        }

        [Fact]
        public void JoinTakesThePlayerIntoTheRoomThatRoomAllowNamesWithTheMainMenuShowingIt()
        {
            // A smartphone (its flat loading screen), logged in, its profile fetched, holding a ticket whose area is the room.
            AppStarter.device = DeviceTypeManager.Device.Smartphone;
            _ = DeviceTypeManager.Instance;
            WorldServer.Start(0);
            Setup.StartTheWebApi();
            VoiceServer.Start(0);
            AppConfig.VoiceChatEnabled = true;
            Setup.LogInAs(78, 4343);
            UserInfoManager.Instance.eventTicketInfo = new EventTicketInfo { eventAreaInfos = new[] { new EventAreaInfo { roomUuid = "room_0001", isScreenShotCameraEnabled = true } } };
            bool profile = false;
            UserInfoManager.Instance.GetMyProfileData(() => profile = true);
            Assert.True(EngineLoop.RunUntil(() => profile, 5));
            // What the main scene's load and start leave: its move objects, its managers from start/'s builder (the
            // avatar list, the network manager joining the network), bridge, video sharing, the AR service the app's
            // start made from its prefab, and the menu from its prefab.
            Delta.Core.Utility.SceneManager.Instance.CurrentScene = Delta.Core.Utility.SceneManager.SceneName.Normerel_Main;
            MoveManager.Instance.MoveSimulateObjInstance();
            var network = Start.Program.BuildMainSceneManagers();
            Delta.VtClient.IW_Bridge.Instance.Initialize();
            _ = ImageDistribution.ImageDistributionServiceManager.Instance;
            ARServiceManager.Setup();
            Setup.PopupsAndThumbnails();
            var menu = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/_Main/MainMenu")).transform;
            // The move system sets itself up a second after it starts (the rig's head goes to MoveManager).
            Assert.True(EngineLoop.RunUntil(() => MoveManager.Instance.HeadObj != null, 5));

            RoomManager.Join(new RoomInfo { roomId = 1, roomUuid = "room_0001", roomName = "Lobby", binaryCode = "" });
            Assert.True(EngineLoop.RunUntil(() => !RoomManager.NowRequestJoin(), 5));
            var login = UserInfoManager.Instance.UserInfo.LoginInfo;
            Assert.Equal(("127.0.0.1", WorldServer.Port.ToString()), (login.accessHost, login.accessPort));
            Assert.Equal("Lobby", menu.Find("HUDTop/RoomName").GetComponent<Text>().text);
            Assert.Equal((false, true, false), (menu.Find("HUDMiddle/GrabRelease").gameObject.activeSelf, menu.Find("HUDBottom/Camera").gameObject.activeSelf, menu.Find("HUDBottom/AR").gameObject.activeSelf));

            // The world scene is up: the bridge connects to the room's world, and the join's setup runs to its end (the room's users asked for).
            network.Connection(UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId.ToString(), 20);
            Assert.True(EngineLoop.RunUntil(() => IWClient.Instance.inRoom && WebApiServer.Received.Any(r => r.Api == "room/user_list"), 5));
            Assert.Equal(78ul, IWClient.Instance.UserID);
            Assert.Equal("usr_78", menu.Find("VoiceChatInfoManager/User/Uuid").GetComponent<Text>().text);
            Assert.True(menu.Find("PileUp/Left/ChatLog").gameObject.activeInHierarchy);

            // Voice chat logs in to the voice server the room's allow answer names and joins the room's normal channel; the
            // menu's voice chat info turns to the open voice chat, with the player's mic as in it (not "other") and the player in its list.
            Assert.True(EngineLoop.RunUntil(() => MMVVServiceManager.Instance.IsConnected(MMVVServiceManager.ConnectionType.Normal), 10));
            Assert.Equal(MMVVServiceManager.Instance.MakeChannelName("Normal"), VoiceServer.Joined.Single().room);
            EngineLoop.RunFrames(30);
            var voice = menu.Find("VoiceChatInfoManager");
            Assert.Equal((true, false, false), (voice.Find("Open").gameObject.activeSelf, voice.Find("Private").gameObject.activeSelf, voice.Find("Area").gameObject.activeSelf));
            Assert.Equal((true, false), (voice.Find("User/MicSame").gameObject.activeSelf, voice.Find("User/MicOther").gameObject.activeSelf));
            Assert.Equal("usr_78", voice.Find("Open/Users/List").GetComponentsInChildren<NodeVoiceChatUser>(true).Single().info.userBaseInfoDisplayController.uuid);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
