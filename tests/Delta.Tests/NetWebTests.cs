using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Servers;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The web API jobs of 004's networking against the web API stand-in, which the client reaches as its HTTP proxy:
    /// login, master data, the world list, thumbnails and direct messages.
    /// </summary>
    [Collection("engine")]
    public class NetWebTests : IDisposable
    {
        static readonly WebProxy proxy = new WebProxy();

        public NetWebTests()
        {
            EngineLoop.Reset();
            WebApiServer.Start(0);
            proxy.Address = new Uri(WebApiServer.BaseUrl);
            HttpClient.DefaultProxy = proxy;
            WebRequestManager.SSLEnabled = false;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            WebApiServer.Stop();
        }

        /// <summary>The managers the main scene finds in place when it starts.</summary>
        static void StartApp()
        {
            AppStarter.device = DeviceTypeManager.Device.Smartphone;
            AppConfig.flowType = AppConfig.FlowType.Default;
            _ = DeviceTypeManager.Instance;
            SaveData.SaveDataManager.Initialize();
            SaveData.SaveDataManager.DeleteAll_Environment();
            ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/PopUp/PopupManager"));
            _ = UserInfoManager.Instance;
            EngineLoop.Tick();
        }

        static readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
        static NetWebTests() { Application.logMessageReceived += (m, st, t) => { lock (log) log.Add(t + ": " + m); }; }
        static string Diag() => string.Join("\n", EngineLoop.Errors.Take(5)) + "\nAPI: " + string.Join(",", WebApiServer.Received.Select(r => r.Api)) + "\nLOG:" + string.Join("\n", log.Where(l => !l.StartsWith("Log")).Take(60));

        static LoginInfomation Login => UserInfoManager.Instance.UserInfo?.LoginInfo;

        [Fact]
        public void MainSceneCreatesAnAccountAndLogsIn()
        {
            StartApp();
            new GameObject("MainScene").AddComponent<MainScene>();
            bool ok = EngineLoop.RunUntil(() => !string.IsNullOrEmpty(Login?.characterUuid), 20);
            Assert.True(ok, Diag());

            var account = WebApiServer.Accounts.Last();
            Assert.Equal(new[] { "account/create", "login" }, WebApiServer.Received.Select(r => r.Api).Where(a => a != "check_version").Take(2));
            Assert.Equal(account.characterUuid, Login.characterUuid);
            Assert.Equal(account.accountToken, Login.accountToken);
            Assert.Equal(account.accessKey, Login.accessKey);
            Assert.Equal("room_0001", UserInfoManager.Instance.UserInfo.DefaultInfo.DefaultRoomInfo.roomUuid);
            Assert.Equal(3f, IWClient.NearDistance);
        }

        [Fact]
        public void RefusedLoginShowsTheServersMessageAndLeavesTheUserLoggedOut()
        {
            WebApiServer.Errors["login"] = new WebApiError(WebApiServer.ErrorAuth, "login refused");
            StartApp();
            new GameObject("MainScene").AddComponent<MainScene>();
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ErrorPopup>() != null, 20), Diag());

            var popup = UnityEngine.Object.FindObjectOfType<ErrorPopup>();
            Assert.Equal("login refused", popup.transform.Find("bg1/Body").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(WebRequestManager.Instance.isErrorLoadStop);
            EngineLoop.RunFrames(5);
            Assert.Equal("", Login.characterUuid ?? "");
            Assert.DoesNotContain(WebApiServer.Received, r => r.Api == "my/profile");
        }
    }
}
