/*
 * Runs the program's start sequence by loading its first scene and stepping the engine loop until
 * a condition holds, then checks where the start ended up: the title scene, an error popup, or a
 * quit. The constructor gives each test a reset engine loop with a 0.1 time step, a fresh
 * temporary persistent data folder, a new process, running servers and registered scenes, and
 * Dispose undoes these. Tests that start twice call EngineLoop.Reset and Setup.NewProcess in
 * between but keep the data folder, so whatever the first run saved is there for the second. The
 * "engine" collection keeps these tests from running in parallel with the others in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Delta.Core.Asset_Bundle;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.Login;
using Delta.Ui.Title;
using Delta.Webview;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Delta.Tests
{
    /// <summary>
    /// The program's start: the start's own scene (start/Program.cs) run in the stand-in engine against the web API stand-in.
    /// </summary>
    [Collection("engine")]
    public class StartTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance per test, so each test gets its own folder; dataPath is read
        /// in the field initializer, before the constructor overwrites
        /// Application.persistentDataPath, so Dispose can restore it.
        /// </summary>
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "StartTests-" + Guid.NewGuid().ToString("N")), dataPath = Application.persistentDataPath;

        readonly Setup.AppSettings settings = new Setup.AppSettings();

        public StartTests()
        {
            EngineLoop.Reset();
            EngineLoop.TimeStep = 0.1f;
            // This must come before Setup.NewProcess and StartServers so save data is created
            // under dataDir, as the first test checks with StartsWith.
            Application.persistentDataPath = dataDir;
            Setup.NewProcess();
            Start.Program.StartServers();
            Start.Program.RegisterScenes();
        }

        public void Dispose()
        {
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
            WebApiServer.Stop();
            VoiceServer.Stop();
            WorldServer.Stop();
            Application.persistentDataPath = dataPath;
            settings.Restore();
            Setup.NewProcess();
            // The folder is deleted last and recursively, once persistentDataPath points back to
            // its earlier value.
            Directory.Delete(dataDir, true);
        }

        /// <summary>Loads the first scene and runs frames until the start has moved on, shown an error, or quit.</summary>
        static void RunStart(Func<bool> until)
        {
            SceneManager.LoadScene(Start.Program.FirstScene);
            // If the condition is not met within the limit, the message lists every error the
            // engine loop collected, one per line.
            Assert.True(EngineLoop.RunUntil(until, 60), string.Join("\n", EngineLoop.Errors));
        }

        static bool NextSceneLoaded() { return SceneManager.GetActiveScene().name == "Normerel_Title"; }

        /// <summary>
        /// FindObjectOfType returns null when no ErrorPopup exists, which the tests use for "no
        /// error shown".
        /// </summary>
        static ErrorPopup Popup() { return UnityEngine.Object.FindObjectOfType<ErrorPopup>(); }

        [Fact]
        public void StartRunsToTheVersionCheckAppliesTheServerUrlsAndOpensTheTitleScreen()
        {
            RunStart(Start.Program.TitleScreenUp);
            Assert.True(NextSceneLoaded());

            Assert.StartsWith(dataDir, SaveDataManager.EnvironmentDataPath);
            Assert.True(Directory.Exists(SaveDataManager.EnvironmentDataPath) && Directory.Exists(SaveDataManager.UserDataPath));
            Assert.Equal("ja", Singleton<ApplicationLanguage>.Instance.Language);
            var call = Assert.Single(WebApiServer.Received, r => r.Api == "check_version");
            Assert.Equal(Application.version, call["app_version"]);
            Assert.Equal(WebApiServer.BaseUrl + "assetbundle/", SingletonMonoBehaviour<AssetBundleManager>.Instance.URL);
            Assert.Equal(WebApiServer.BaseUrl + "webview/", SingletonMonoBehaviour<WebviewControl>.Instance.ServerURL);
            Assert.Equal(WebApiServer.BaseUrl + "res/", WebRequestManager.GetResourceURL());
            Assert.Null(Popup());
        }

        [Fact]
        public void VersionCheckShowsTheServersErrorAndOnARefusedConnectionAPopupThatQuits()
        {
            // A non-zero errCode fails the request (WebRequest.ErrorCheck); an error result is one the request completes with.
            WebApiServer.Errors["check_version"] = new WebApiError(0, "version too old", "NG");
            RunStart(() => Popup() != null);
            var texts = Popup().GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
            // Only the first two Text components are compared: the localized API error title and
            // the server's message.
            Assert.Equal(new[] { Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(ErrorPopup.ERROR_TITLE_API_LABEL, 0), "version too old" }, texts.Take(2));
            Assert.False(NextSceneLoaded());

            // Starting a second time inside the test needs the same resets the constructor and
            // Dispose perform.
            EngineLoop.Reset();
            Setup.NewProcess();
            // Binding to port 0 gets a free port; stopping the listener right after leaves that
            // address refusing connections, so the proxy points at a dead endpoint.
            var dead = new TcpListener(IPAddress.Loopback, 0);
            dead.Start();
            Start.Program.Proxy.Address = new Uri("http://" + dead.LocalEndpoint + "/");
            dead.Stop();
            bool quit = false;
            Action onQuit = () => quit = true;
            // The handler is removed in finally so a later test's quit does not run it.
            Application.quitting += onQuit;
            try
            {
                RunStart(() => Popup() != null);
                var button = Popup().GetComponentsInChildren<UiColliderErrorPopup>().Single();
                // The pointer-down comes first, and then the play action runs; after that the quit
                // has to arrive within the limit.
                button.OnPointerDown(null);
                button.ButtonAction_play();
                Assert.True(EngineLoop.RunUntil(() => quit, 10));
            }
            finally { Application.quitting -= onQuit; }
        }

        [Fact]
        public void TheTermsOkPressedBeforeTheirTickDoesNothingAndAgreesOnceTicked()
        {
            RunStart(Start.Program.TitleScreenUp);
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCheckTermsOfService p && p.isActiveAndEnabled, 10), string.Join("\n", EngineLoop.Errors));
            var terms = PopupManager.Instance.GetPopup();
            // A left click on OK, as the title's event system takes it (an overlay canvas is in screen pixels).
            void PressOk()
            {
                // Moving the mouse to OK, holding the button for one tick and releasing it makes a
                // full click; the five frames give the event system time to handle it.
                Input.mousePosition = terms.transform.Find("Ok").position;
                Input.SetKey(KeyCode.Mouse0, true);
                EngineLoop.Tick();
                Input.SetKey(KeyCode.Mouse0, false);
                EngineLoop.RunFrames(5);
            }
            PressOk();
            // With the box unticked, OK leaves the same popup up and the login button hidden.
            Assert.Same(terms, PopupManager.Instance.GetPopup());
            Assert.False(TitleUi.Instance.startLoginButton.activeInHierarchy);
            UiAccountTests.Click(terms.transform.Find("ServiceCheck"));
            PressOk();
            Assert.True(EngineLoop.RunUntil(() => TitleUi.Instance.startLoginButton.activeInHierarchy, 10), string.Join("\n", EngineLoop.Errors));
        }

        [Fact]
        public void SaveDataKeepsEnvironmentValuesAcrossTwoStarts()
        {
            // The title's login mode button switches to Manual and saves it.
            RunStart(Start.Program.TitleScreenUp);
            Assert.False(AppConfig.debugModeEnabled);
            // Agreeing first lets the login mode button act instead of being held behind the terms
            // popup.
            Setup.AgreeToTheTerms();
            UiAccountTests.Click(TitleUi.Instance.transform.Find("LoginMode"));
            // Saving to disk here is what carries the value to the second start, because
            // NewProcess gives the second start a new process.
            SaveDataManager.SetBool_Environment("DeltaDebugModeEnabled", true);
            SaveDataManager.Save_Environment();

            EngineLoop.Reset();
            Setup.NewProcess();
            // The second run waits only for the title scene, then checks that both saved values
            // were read back.
            RunStart(NextSceneLoaded);
            Assert.True(AppConfig.debugModeEnabled);
            Assert.Equal(DeviceTypeManager.AccountRegistrationMode.Manual, SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode);
        }

        [Fact]
        public void TheRigRunsInTheFirstScenesErrorPopupAndFromTheStartThroughTheTitleIntoTheMainScene()
        {
            // The first scene's version check refused: its error popup, up for some frames, its Continue pressed.
            WebApiServer.Errors["check_version"] = new WebApiError(0, "version too old", "NG");
            RunStart(() => Popup() != null);
            EngineLoop.RunFrames(10);
            UiAccountTests.Click(Popup().transform.Find("bg1/Button1"));
            EngineLoop.RunFrames(10);
            Assert.Null(Popup());
            Assert.DoesNotContain(EngineLoop.Errors, e => e.StackTrace.Contains("MoveControllerPc"));

            // A new start, through the title's start into the main scene and its room: a movement key moves the player.
            EngineLoop.Reset();
            Setup.NewProcess();
            // Clearing the forced error lets this start pass the version check.
            WebApiServer.Errors.Clear();
            WorldServer.Start(0);
            RunStart(Start.Program.TitleScreenUp);
            WebApiTests.PressStartOnTheTitle();
            // Both the room entry and the fade-in have to finish before input reaches the player.
            Assert.True(EngineLoop.RunUntil(() => IWClient.Instance.inRoom && Delta.VtClient.IW_Bridge.Instance.isFadeinFinishedEvent, 30), WebApiTests.Diag());
            var player = MoveManager.Instance.AvatarPosTransform;
            var start = player.position;
            Input.SetKey(KeyCode.W, true);
            EngineLoop.RunFrames(4);
            Input.SetKey(KeyCode.W, false);
            // Holding W for four frames must move the avatar more than 0.1 forward along z; the
            // message shows the actual offset.
            Assert.True((player.position - start).z > 0.1f, (player.position - start).ToString());
            Assert.DoesNotContain(EngineLoop.Errors, e => e.StackTrace.Contains("MoveControllerPc"));
        }
    }
}
