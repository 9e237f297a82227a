using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using Delta.VtClient;
using Servers;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>The setup steps several test files share.</summary>
    internal static class Setup
    {
        /// <summary>
        /// The web API stand-in on a free port, reached as the client's HTTP proxy (as start/ does; the proxy
        /// object in place is kept, so a client made earlier follows it), SSL off.
        /// </summary>
        internal static void StartTheWebApi()
        {
            WebApiServer.Start(0);
            var proxy = HttpClient.DefaultProxy as WebProxy ?? new WebProxy();
            proxy.Address = new Uri(WebApiServer.BaseUrl);
            HttpClient.DefaultProxy = proxy;
            WebRequestManager.SSLEnabled = false;
        }

        /// <summary>The voice server stand-in on a free port, where the voice engine's connections go (the Mrs3 stand-in's redirect, as start/ sets it).</summary>
        internal static int StartTheVoiceServer()
        {
            int port = VoiceServer.Start(0);
            Mrs3.Redirect = new IPEndPoint(IPAddress.Loopback, port);
            return port;
        }

        /// <summary>A new account of the web API stand-in, named "me", as the login leaves it in the user's login info.</summary>
        internal static WebApiServer.Account LogInAFreshAccount()
        {
            var me = new WebApiServer.Account { characterId = 100 + WebApiServer.Accounts.Count, characterUuid = "usr_" + Guid.NewGuid(), accountToken = Guid.NewGuid().ToString("N"), name = "me" };
            WebApiServer.Accounts.Add(me);
            var login = UserInfoManager.Instance.UserInfo.LoginInfo;
            (login.characterId, login.characterUuid, login.accountToken) = (me.characterId, me.characterUuid, me.accountToken);
            return me;
        }

        /// <summary>The account usr_ID (token tokID, the world server's access key) of the web API stand-in, logged in as the login leaves it.</summary>
        internal static LoginInfomation LogInAs(int id, ulong accessKey)
        {
            var account = new WebApiServer.Account { characterId = id, characterUuid = "usr_" + id, accountToken = "tok" + id, accessKey = accessKey };
            WebApiServer.Accounts.Add(account);
            _ = UserInfoManager.Instance;
            EngineLoop.Tick();
            var login = new LoginInfomation { characterId = id, characterUuid = account.characterUuid, accountToken = account.accountToken, accessKey = account.accessKey };
            UserInfoManager.Instance.UserInfo.SetLoginData(login);
            return login;
        }

        /// <summary>
        /// Enters room 1 as the app does once the world scene is loaded: room/allow through the app's request (its
        /// answer's host and port go to the login), then FrontierNetworkManager.Connection, until the client is in the room.
        /// </summary>
        internal static void EnterRoomOne(FrontierNetworkManager network, LoginInfomation login)
        {
            var room = new RoomInfo { roomId = 1, roomUuid = "room_0001", roomName = "Lobby", binaryCode = "" };
            var web = WebRequestManager.Instance;
            bool allowed = false;
            web.StartRequest(apiName: "room/allow", type: WebRequestManager.ReceiveType.Json, data: RoomAllowContainer.GetRequestData(room.roomUuid, null, null), success: () =>
            {
                var response = RoomAllowContainer.GetResponse(web.JsonText);
                login.accessHost = response.__dat.host;
                login.accessPort = response.__dat.port;
                allowed = response.__dat.allowJoin == "true";
            });
            Assert.True(EngineLoop.RunUntil(() => allowed, 5));
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(room, null);
            RoomInfoManager.Instance.roomInfo = room;
            network.Connection(room.roomId.ToString());
            Assert.True(EngineLoop.RunUntil(() => IWClient.Instance.inRoom, 5));
        }

        /// <summary>
        /// The world entered on the device: its rig of the device manager, the player's move objects and avatar,
        /// and what the bridge and the room set once the world is entered and faded in, with the scene's event system; frames run
        /// a quarter second.
        /// </summary>
        internal static MoveManager EnterTheWorldOn(DeviceTypeManager.Device device)
        {
            EngineLoop.TimeStep = 0.25f;
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            AppStarter.device = device;
            _ = DeviceTypeManager.Instance;
            _ = UserInfoManager.Instance;
            var move = MoveManager.Instance;
            EngineLoop.RunFrames(6);
            move.MoveSimulateObjInstance();
            var avatar = new GameObject("Avatar", typeof(Animator), typeof(Delta.Avatar.Emote.EmoteManager));
            avatar.transform.SetParent(move.AvatarPosTransform);
            UserInfoManager.Instance.SetupAvatar(avatar);
            IW_Bridge.Instance.isFadeinFinishedEvent = IW_Bridge.Instance.isEndFinishInitializeWorldScene = true;
            RoomInfoManager.Instance.roomInfo = new RoomInfo();
            return move;
        }

        /// <summary>The app settings (AppConfig's statics) as they are now; the start sets them from its scene, Restore puts them back.</summary>
        internal sealed class AppSettings
        {
            static readonly FieldInfo[] fields = typeof(AppConfig).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsLiteral && !f.IsInitOnly).ToArray();
            readonly object[] values = fields.Select(f => f.GetValue(null)).ToArray();
            internal void Restore() { for (int i = 0; i < fields.Length; i++) fields[i].SetValue(null, values[i]); }
        }

        /// <summary>What a new process starts with: AppStarter's and the OS check's once-per-process flags, the save data read from disk and the profiles the menus cached cleared.</summary>
        internal static void NewProcess()
        {
            typeof(AppStarter).GetField("initialized_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            OSVersionChecker.versionChecked = false;
            typeof(SaveData.SaveDataManager).GetField("environmentData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(Singleton<ProfilePageDataManager>).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// The app run as a new process on a device not used before (a fresh data folder); disposing puts back what the
        /// start set, for the tests that follow: the app settings, the data folder, the once-per-process state.
        /// </summary>
        internal sealed class NewRun : IDisposable
        {
            readonly AppSettings settings = new AppSettings();
            readonly string dataDir = Path.Combine(Path.GetTempPath(), "run-" + Guid.NewGuid().ToString("N")), dataPath = Application.persistentDataPath;

            internal NewRun()
            {
                Application.persistentDataPath = dataDir;
                NewProcess();
            }

            public void Dispose()
            {
                Application.persistentDataPath = dataPath;
                settings.Restore();
                NewProcess();
                Directory.Delete(dataDir, true);
            }
        }

        /// <summary>
        /// The terms popup the title shows a device not used before, ticked and agreed to through its buttons (pressed as the
        /// event system gives them); the title's start button then shows.
        /// </summary>
        internal static void AgreeToTheTerms()
        {
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCheckTermsOfService p && p.isActiveAndEnabled, 10), string.Join("\n", EngineLoop.Errors));
            var terms = PopupManager.Instance.GetPopup();
            UiAccountTests.Click(terms.transform.Find("ServiceCheck"));
            UiAccountTests.Click(terms.transform.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => TitleUi.Instance.startLoginButton.activeInHierarchy, 10), string.Join("\n", EngineLoop.Errors));
        }

        /// <summary>A port of 127.0.0.1 that nothing listens on.</summary>
        internal static int DeadPort()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>A master .db as the server serves it: one table and its rows, values as parameters.</summary>
        internal static byte[] MasterDb(string create, string insert, params object[][] rows)
        {
            string path = Path.Combine(Path.GetTempPath(), "mst-" + Guid.NewGuid().ToString("N") + ".db");
            using (var db = new SQLite.SQLiteConnection(path))
            {
                db.Execute(create);
                foreach (var row in rows) db.Execute(insert, row);
            }
            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            return bytes;
        }

        /// <summary>A zip archive holding one text entry.</summary>
        internal static byte[] Zip(string entry, string text)
        {
            var ms = new MemoryStream();
            using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
            using (var w = new StreamWriter(zip.CreateEntry(entry).Open()))
                w.Write(text);
            return ms.ToArray();
        }

        /// <summary>The popup manager from its prefab and the thumbnail cache, as the app's start leaves them.</summary>
        internal static void PopupsAndThumbnails()
        {
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/PopUp/PopupManager"));
            Delta.Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
        }
    }
}
