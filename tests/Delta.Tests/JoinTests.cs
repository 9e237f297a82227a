using System;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Asset_Bundle;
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
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid is "usr_78" or "usr_79" or "usr_80");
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
            Setup.StartTheVoiceServer();
            AppConfig.VoiceChatEnabled = true;
            Setup.LogInAs(78, 4343);
            // The ticket flow's main scene logs in again with the mail login the player holds.
            (WebApiServer.Accounts.Last().mail, WebApiServer.Accounts.Last().password, WebApiServer.Accounts.Last().mailValidated) = ("aki@example.com", "pw78", true);
            (UserInfoManager.Instance.UserInfo.linkLoginData.accountName, UserInfoManager.Instance.UserInfo.linkLoginData.accountPassword) = ("aki@example.com", "pw78");
            UserInfoManager.Instance.eventTicketInfo = new EventTicketInfo { eventAreaInfos = new[] { new EventAreaInfo { roomUuid = "room_0001", isScreenShotCameraEnabled = true } } };
            bool profile = false;
            UserInfoManager.Instance.GetMyProfileData(() => profile = true);
            Assert.True(EngineLoop.RunUntil(() => profile, 5));
            // What the main scene's load and start leave: its move objects, its managers from start/'s builder (the
            // avatar list, video sharing, the network manager joining the network), bridge, the AR service the app's
            // start made from its prefab, and the menu from its prefab.
            Delta.Core.Utility.SceneManager.Instance.CurrentScene = Delta.Core.Utility.SceneManager.SceneName.Normerel_Main;
            MoveManager.Instance.MoveSimulateObjInstance();
            var network = Start.Program.BuildMainSceneManagers();
            Delta.VtClient.IW_Bridge.Instance.Initialize();
            ARServiceManager.Setup();
            Setup.PopupsAndThumbnails();
            SingletonMonoBehaviour<AssetBundleManager>.Instance.URL = WebApiServer.BaseUrl + "assetbundle/";   // as the app's start sets it from check_version
            var menu = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/_Main/MainMenu")).transform;
            // The move system sets itself up a second after it starts (the rig's head goes to MoveManager).
            Assert.True(EngineLoop.RunUntil(() => MoveManager.Instance.HeadObj != null, 5));

            // Two others already stand in the room.
            WebApiServer.Accounts.AddRange(new[] { new WebApiServer.Account { characterId = 79, characterUuid = "usr_79", name = "Aki" }, new WebApiServer.Account { characterId = 80, characterUuid = "usr_80", name = "Mio" } });
            using var aki = new NetTests.Peer(WorldServer.Port, 79);
            using var mio = new NetTests.Peer(WorldServer.Port, 80);

            RoomManager.Join(new RoomInfo { roomId = 1, roomUuid = "room_0001", roomName = "Lobby", binaryCode = "" });
            Assert.True(EngineLoop.RunUntil(() => !RoomManager.NowRequestJoin(), 5));
            var login = UserInfoManager.Instance.UserInfo.LoginInfo;
            Assert.Equal(("127.0.0.1", WorldServer.Port.ToString()), (login.accessHost, login.accessPort));
            Assert.Equal("Lobby", menu.Find("HUDTop/RoomName").GetComponent<Text>().text);
            Assert.Equal((false, true, false), (menu.Find("HUDMiddle/GrabRelease").gameObject.activeSelf, menu.Find("HUDBottom/Camera").gameObject.activeSelf, menu.Find("HUDBottom/AR").gameObject.activeSelf));

            // The world scene is up (initialized): the bridge connects to the room's world, and the join's setup runs to its
            // end: the room's users, the player and the two others, come to the client with no error popup.
            Delta.VtClient.IW_Bridge.Instance.isEndFinishInitializeWorldScene = true;
            network.Connection(UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId.ToString(), 20);
            Assert.True(EngineLoop.RunUntil(() => IWClient.Instance.inRoom && RoomInfoManager.Instance.joinUserList.Count == 3, 5));
            Assert.Equal(78ul, IWClient.Instance.UserID);
            Assert.Equal(new[] { "usr_78", "usr_79", "usr_80" }, RoomInfoManager.Instance.joinUserList.Select(u => u.characterUuid).OrderBy(u => u));
            Assert.Equal("Mio", RoomInfoManager.Instance.GetRoomUserinfo("usr_80").name);
            Assert.Null(UnityEngine.Object.FindObjectOfType<Delta.Ui.Common.ErrorPopup>());
            Assert.Equal("usr_78", menu.Find("VoiceChatInfoManager/User/Uuid").GetComponent<Text>().text);
            Assert.True(menu.Find("PileUp/Left/ChatLog").gameObject.activeInHierarchy);

            // Voice chat logs in to the voice server the room's allow answer names and joins the room's normal channel and its
            // loudspeaker channel (the room has no loudspeaker areas); the menu's voice chat info turns to the open voice chat,
            // with the player's mic as in it (not "other") and the player in its list.
            var service = MMVVServiceManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => service.IsConnected(MMVVServiceManager.ConnectionType.Normal) && service.IsConnected(MMVVServiceManager.ConnectionType.LoudspeakerWorld), 10));
            Assert.Contains(VoiceServer.Joined, u => u.room == service.MakeChannelName("Normal"));
            Assert.Contains(VoiceServer.Joined, u => u.room == "room_0001_LoudspeakerWorld");
            EngineLoop.RunFrames(30);
            var voice = menu.Find("VoiceChatInfoManager");
            Assert.Equal((true, false, false), (voice.Find("Open").gameObject.activeSelf, voice.Find("Private").gameObject.activeSelf, voice.Find("Area").gameObject.activeSelf));
            Assert.Equal((true, false), (voice.Find("User/MicSame").gameObject.activeSelf, voice.Find("User/MicOther").gameObject.activeSelf));
            Assert.Equal("usr_78", voice.Find("Open/Users/List").GetComponentsInChildren<NodeVoiceChatUser>(true).Single().info.userBaseInfoDisplayController.uuid);

            // A gimmick content change pushed to the world: the client fetches the room's gimmick list.
            int asked = WebApiServer.Received.Count(r => r.Api == "gimmick_content/list");
            WorldServer.PushWorldMessage(1, 6, "{}");
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Count(r => r.Api == "gimmick_content/list") > asked, 5));
            EngineLoop.RunFrames(5);
            Assert.Null(UnityEngine.Object.FindObjectOfType<Delta.Ui.Common.ErrorPopup>());

            // A private voice chat, connected as the private chat manager does once its channel is joined, reaches it too;
            // each at the address room/allow names.
            service.Connect(MMVVServiceManager.ConnectionType.PrivateWorld, service.MakeChannelName("room_0001", "pvc-1"));
            Assert.True(EngineLoop.RunUntil(() => service.IsConnected(MMVVServiceManager.ConnectionType.PrivateWorld), 10));
            Assert.Contains(VoiceServer.Joined, u => u.room == service.MakeChannelName("room_0001", "pvc-1"));
            Assert.All(new[] { MMVVServiceManager.ConnectionType.Normal, MMVVServiceManager.ConnectionType.LoudspeakerWorld, MMVVServiceManager.ConnectionType.PrivateWorld }.Select(t => service.GetMMVVEngine(t).sendConnectionInfo),
                c => Assert.Equal("127.0.0.1:" + VoiceServer.Port, c.currentIpAddress + ":" + c.currentPortNumber));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
