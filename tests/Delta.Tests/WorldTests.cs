/*
 * Drives in-world client parts through the engine's frame loop: each test creates singletons or
 * components, advances EngineLoop frames and asserts on the state they reach. The constructor
 * fixes each frame at 0.25 s, so frame counts stand for time, four frames to the second. Tests
 * that make HTTP calls start a local web API server through StartWebApi and stop it in a finally
 * block, and several also redirect Application.persistentDataPath and put it back. Dispose zeroes
 * the step, resets the loop and restores AppStarter.device, which several tests overwrite, so no
 * test starts from another's state.
 */
using System;
using System.IO;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Asset_Bundle;
using Delta.Core.GameTime;
using Delta.Core.Language.Code;
using Delta.Core.Parse;
using Delta.Core.UploadLog;
using Delta.Core.Utility;
using Delta.Device;
using Delta.DummyClient;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Sound;
using Delta.Webview;
using Firebase.Storage;
using Servers;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// 004's in-world parts: game time, the software keyboard of the
    /// webview, language texts and codes, the asset bundle cache.
    /// </summary>
    [Collection("engine")]
    public class WorldTests : IDisposable
    {
        /// <summary>
        /// Captured at construction so that Dispose can put back the start device that the
        /// device-type, webview and camera tests assign.
        /// </summary>
        readonly DeviceTypeManager.Device startDevice = AppStarter.device;

        public WorldTests()
        {
            EngineLoop.Reset();
            EngineLoop.TimeStep = 0.25f;
        }

        /// <summary>
        /// Runs after each test even when it fails, undoing the step and the device the constructor
        /// and the test set.
        /// </summary>
        public void Dispose()
        {
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
            AppStarter.device = startDevice;
        }

        [Fact]
        public void GameTimeFollowsTheServerTimeAsFramesPass()
        {
            var gameTime = GameTimeManager.Instance;
            // These frames pass before the request time is set and add nothing: ten frames at 0.25
            // s are 2.5 s, and the expected value below is the set time plus 2, not plus 3.
            EngineLoop.RunFrames(3);
            gameTime.SetRequestTimeByUnixTime(1700000000);
            EngineLoop.RunFrames(10);

            // 2.5 s elapsed gives plus 2, so the game time counts whole seconds and drops the
            // fraction.
            Assert.Equal(1700000002, gameTime.GetGameUnixTime());
            // Converting to DateTime and back must give the same unix time, so the round trip
            // loses nothing at second precision.
            Assert.Equal(1700000002, GameTimeManager.GetUnixTimeByDataTime(GameTimeManager.GetDateTimeByUnixTime(gameTime.GetGameUnixTime())));
        }

        [Fact]
        public void SoftwareKeyboardGivesTheTextOnlyWhenTypingIsDone()
        {
            // This device has no on-screen keyboard: opening one is refused.
            SoftwareKeyboard.touchScreenKeyboard = null;
            // With no keyboard object, Open returns false, and IsEnd reports true so that a loop
            // polling it ends at once.
            Assert.False(SoftwareKeyboard.Open("url"));
            Assert.True(SoftwareKeyboard.IsEnd());

            SoftwareKeyboard.touchScreenKeyboard = TouchScreenKeyboard.Open("https://");
            SoftwareKeyboard.touchScreenKeyboard.text = "https://127.0.0.1/";
            // While the keyboard is still active, IsEnd is false and the result stays empty even
            // though text already holds a URL.
            Assert.False(SoftwareKeyboard.IsEnd());
            Assert.Equal("", SoftwareKeyboard.GetResultString());

            // Only the Done status releases the typed text.
            SoftwareKeyboard.touchScreenKeyboard.status = TouchScreenKeyboard.Status.Done;
            Assert.True(SoftwareKeyboard.IsEnd());
            Assert.Equal("https://127.0.0.1/", SoftwareKeyboard.GetResultString());

            // A cancelled keyboard yields the empty string again, so cancelled input is dropped
            // even after it was Done.
            SoftwareKeyboard.touchScreenKeyboard.status = TouchScreenKeyboard.Status.Canceled;
            Assert.Equal("", SoftwareKeyboard.GetResultString());
        }

        [Fact]
        public void LanguageTextsFillPlaceholdersInOrderAndLanguagesMapToCodes()
        {
            // Placeholders are filled left to right: three [%s] with two arguments fill the first
            // two, and the third stays literal.
            Assert.Equal("Alice has 3 [%s]", new LanguageParser().Parse("[%s] has [%s] [%s]", "Alice", 3));

            var iso = new ISO();
            Assert.Equal("en", iso.GetCode(SystemLanguage.English));
            Assert.Equal("zh_tw", iso.GetCode(SystemLanguage.ChineseTraditional));
            // A language with no mapping of its own falls back to the Japanese code.
            Assert.Equal("ja", iso.GetCode(SystemLanguage.Unknown));
            // Every supported language must map to a code of its own; two languages sharing one
            // code would make the distinct count fall below the array length.
            Assert.Equal(iso.SupportedLanguages().Length, iso.SupportedLanguages().Select(iso.GetCode).Distinct().Count());
        }

        [Fact]
        public void BundleCacheUnloadsABundleAndItsDependenciesWithTheLastReference()
        {
            // A unique folder per run keeps repeated runs apart; it is deleted once the checks
            // pass.
            string root = Path.Combine(Path.GetTempPath(), "world-bundles-" + Guid.NewGuid().ToString("N"));
            // Writes a one-file folder and loads it as a bundle, so the bundle's name is the
            // folder name.
            AssetBundle Make(string name)
            {
                Directory.CreateDirectory(Path.Combine(root, name));
                File.WriteAllText(Path.Combine(root, name, "note.txt"), name);
                return AssetBundle.LoadFromFile(Path.Combine(root, name));
            }
            var avatar = Make("Avatar_A");
            var shared = Make("Shared");
            // Empties the cache first, so bundles left by earlier tests cannot change the counts
            // below.
            AssetBundleCache.AllUnload(false);
            AssetBundleCache.AddAssetBundle(avatar);
            AssetBundleCache.AddAssetBundle(shared);
            // Shared is recorded as a dependency of Avatar_A, which ties its unloading to its
            // parent's.
            AssetBundleCache.SetDependencyAssetBundles(avatar, new[] { shared });
            // Avatar_A is held twice and Shared once, so Avatar_A takes two unloads to go.
            AssetBundleCache.AddReferencedCount(avatar);
            AssetBundleCache.AddReferencedCount(avatar);
            AssetBundleCache.AddReferencedCount(shared);

            // The lower-case lookup finds the bundle added as Avatar_A, so names match without
            // regard to case.
            Assert.Same(avatar, AssetBundleCache.GetAssetBundle("avatar_a"));
            // First unload: Avatar_A's count goes from 2 to 1, and both bundles stay.
            AssetBundleCache.Unload("Avatar_A", true);
            Assert.True(AssetBundleCache.Contains("Avatar_A"));
            Assert.True(AssetBundleCache.Contains("Shared"));   // kept while its parent is held
            // Second unload: the count reaches 0, Avatar_A leaves the cache, and Shared goes with
            // it although nothing released its own count of 1.
            AssetBundleCache.Unload("Avatar_A", true);
            Assert.False(AssetBundleCache.Contains("Avatar_A"));
            Assert.False(AssetBundleCache.Contains("Shared"));
            // The last unload with true also takes the bundle out of the engine's list of loaded
            // bundles.
            Assert.DoesNotContain(avatar, AssetBundle.GetAllLoadedAssetBundles());
            Directory.Delete(root, true);
        }

        static string TempDir()
        {
            // Each call makes a new, empty folder under the system temp path.
            string dir = Path.Combine(Path.GetTempPath(), "world-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Points the client's HTTP at the web API stand-in (as start/Program.cs does).</summary>
        static void StartWebApi()
        {
            // Each test that calls this stops WebApiServer in its finally block, so the next one
            // starts the server afresh.
            Setup.StartTheWebApi();
            WebRequestManager.URLtype = WebRequestManager.ConnectURLtype.Dev;
        }

        [Fact]
        public void UploadLogHandsTheFinishedActionLogToStorageUnderTheCharacter()
        {
            string dataPath = Application.persistentDataPath;
            // Redirected to an empty folder for this test and restored in finally, so files
            // written here do not reach the shared data path.
            Application.persistentDataPath = TempDir();
            try
            {
                string logDir = TempDir();
                ActionLogger.Instance.logPath_ = logDir;   // the action logger's folder
                File.WriteAllText(Path.Combine(logDir, "log_20250101_000000.txt"), "yesterday");
                // The 50 ms pause gives the second file a later write time, making it the newest
                // log, the one still open for writing that must not be sent.
                System.Threading.Thread.Sleep(50);
                File.WriteAllText(Path.Combine(logDir, "log_20250102_000000.txt"), "today, still being written");

                var storage = FirebaseStorage.DefaultInstance;
                SaveDataManager.SetString_Environment("CharacterUuid", "");
                // An empty character uuid means there is no owner to file the log under.
                UploadLogManager.Instance.Upload();   // no character yet: nothing is sent
                // The 300 ms wait gives any upload time to arrive before its absence is checked.
                System.Threading.Thread.Sleep(300);
                Assert.DoesNotContain(storage.Objects.Keys, k => k.Contains("log_2025"));   // (an earlier test's main scene may have sent its own log)
                SaveDataManager.SetString_Environment("CharacterUuid", "usr_1");
                UploadLogManager.Instance.Upload();

                // The key's date folder comes from the file's creation time, not from the date in
                // its name, so the expected key is built the same way.
                string date = new FileInfo(Path.Combine(logDir, "log_20250101_000000.txt")).CreationTime.ToString("yyyyMMdd");
                string key = "gs://your-project-id.appspot.com/log/" + date + "/usr_1_log_20250101_000000.txt";
                // RunUntil advances frames and returns whether the condition came true, so the
                // upload has to finish within its limit.
                Assert.True(EngineLoop.RunUntil(() => storage.Objects.ContainsKey(key)));
                Assert.Equal("yesterday", System.Text.Encoding.UTF8.GetString(storage.Objects[key]));
                // Only the older log was sent: exactly one key carries a log name.
                Assert.Single(storage.Objects.Keys, k => k.Contains("log_2025"));   // the newest file stays
            }
            finally
            {
                // Cleared in finally so later tests do not find a character uuid left behind.
                SaveDataManager.SetString_Environment("CharacterUuid", "");
                Application.persistentDataPath = dataPath;
            }
        }

        [Fact]
        public void DummyClientLogsATestAccountInHeadless()
        {
            StartWebApi();
            // Batch mode runs the client without graphics, as on a headless host; it is turned off
            // again in finally.
            Application.isBatchMode = true;
            try
            {
                _ = IWClient.Instance;   // the app's world client (its device manager asks for it each frame) before the dummies' own, which hooks the same receivers after it
                var dummy = new GameObject("Dummy");
                var gui = dummy.AddComponent<DummyGUI>();
                dummy.AddComponent<DummyJsonData>();
                var login = dummy.AddComponent<DummyAccountLogin>();
                dummy.AddComponent<IWDummyClient>();
                var test = dummy.AddComponent<DummyTest>();
                test.enabled = false;   // its room part after the login, against the world server stand-in
                // SceneValue fills the GUI's serialized fields, linking it to the test and login
                // components the way a scene would.
                Start.Program.SceneValue(gui, "dummyTest", test);
                Start.Program.SceneValue(gui, "loginIndo", login);
                // The requested device decides the platform value sent at login, asserted as "2"
                // below.
                login.requestDevice = Delta.Device.DeviceTypeManager.RequestDeviceType.Mac;

                // The GUI's connect flag comes up only after the account is created and the login
                // has succeeded.
                Assert.True(EngineLoop.RunUntil(() => gui.mrsConnectFlag));
                Assert.True(login.loginFlag);
                Assert.NotNull(login.OriginalAvatar);
                var calls = WebApiServer.Received.Select(r => r.Api).ToList();
                // Exactly two requests in this order: the dummy creates an account and then logs
                // in with it.
                Assert.Equal(new[] { "account/create", "login" }, calls);
                var sent = WebApiServer.Received.Last();
                Assert.Equal("2", sent["device_platform"]);
                // The device uuid and password sent at login belong to an account the server
                // created, so the login uses the account just made.
                Assert.Contains(WebApiServer.Accounts, a => a.deviceUuid == sent["device_uuid"] && a.devicePassword == sent["device_password"]);

                // its room part: four dummies (users 100000000 on, each its own key) join world 1 one after another; the world
                // server refuses the second and the last, the third still connects and joins, and once all are through the joined
                // ones move along their routes
                dummy.GetComponent<DummyJsonData>().settingData.num = 4;
                // batchSetting is private, so reflection reaches it and its Server member to point
                // the dummies at the local world server.
                var batch = typeof(DummyTest).GetField("batchSetting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(test);
                var server = batch.GetType().GetField("Server").GetValue(batch);
                Start.Program.SceneValue(server, "IP", "127.0.0.1");
                // Port 0 lets the system pick a free port; the port Start returns is written into
                // the settings.
                Start.Program.SceneValue(server, "Port", WorldServer.Start(0));
                // Only these two user ids are let into world 1, which is why Joined lists exactly
                // them.
                WorldServer.Allow(1, 100000000, 100000000);
                WorldServer.Allow(1, 100000002, 100000002);
                _ = UserInfoManager.Instance;   // whose user the dummies' character packets read
                test.enabled = true;
                // On failure the message carries the errors the engine loop collected, to show why
                // no connection came up.
                Assert.True(EngineLoop.RunUntil(() => test.isConnection, 10), string.Join("\n", EngineLoop.Errors));
                Assert.Equal(new ulong[] { 100000000, 100000002 }, WorldServer.Joined(1).OrderBy(u => u));
                // Passing true includes inactive objects, so a dummy that joined but is disabled
                // still counts.
                var dummies = UnityEngine.Object.FindObjectsOfType<Delta.Network.RealTime.MunObjSync>(true);
                var at = dummies.Select(d => d.transform.position).ToArray();
                EngineLoop.RunFrames(2);
                Assert.Equal(2, dummies.Length);
                // Each joined dummy's position differs from the one taken two frames earlier,
                // showing that they move along their routes.
                Assert.All(dummies.Zip(at), d => Assert.NotEqual(d.Second, d.First.transform.position));
            }
            finally
            {
                Application.isBatchMode = false;
                // Both servers are stopped even when an assertion fails, so their ports and state
                // do not carry over.
                WebApiServer.Stop();
                WorldServer.Stop();
            }
        }

        [Fact]
        public void DeviceTypeManagerTakesTheDeviceTheStartChoseAndTellsTheServerItsPlatform()
        {
            AppStarter.device = DeviceTypeManager.Device.OculusQuest;
            var quest = DeviceTypeManager.Instance;
            EngineLoop.RunFrames(1);
            // A Quest start stays a Quest device but reports Android to the server.
            Assert.Equal((DeviceTypeManager.Device.OculusQuest, DeviceTypeManager.RequestDeviceType.Android), (quest.device, quest.RequestDevice));
            // Destroyed at once so that the next Instance call builds a new manager, as NotSame
            // checks below.
            UnityEngine.Object.DestroyImmediate(quest.gameObject);

            AppStarter.device = DeviceTypeManager.Device.WebBrowser;
            var pc = DeviceTypeManager.Instance;
            EngineLoop.RunFrames(1);
            Assert.NotSame(quest, pc);
            // A web browser start is handled as a PC and reports Windows to the server.
            Assert.Equal((DeviceTypeManager.Device.Pc, DeviceTypeManager.RequestDeviceType.Win), (pc.device, pc.RequestDevice));
        }

        [Fact]
        public void UserInfoManagerHoldsTheLoggedInUserAndLoadsTheirProfile()
        {
            StartWebApi();
            try
            {
                lock (WebApiServer.Accounts)
                    WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 70, characterUuid = "usr_70", accountToken = "token70", name = "Alice" });
                var device = DeviceTypeManager.Instance;
                var users = UserInfoManager.Instance;
                EngineLoop.RunFrames(1);
                // These credentials are what GetMyProfileData sends; the last request's fields are
                // compared with them at the end.
                users.UserInfo.SetLoginData(new LoginInfomation { characterUuid = "usr_70", accountToken = "token70", characterId = 70 });

                bool loaded = false;
                users.GetMyProfileData(() => loaded = true);
                Assert.True(EngineLoop.RunUntil(() => loaded));
                Assert.Equal("Alice", users.myProfileData.accountName);
                // The account sets no comment, and the loaded profile holds the empty string
                // rather than null.
                Assert.Equal("", users.myProfileData.accountComment);
                Assert.Equal(("usr_70", "token70"), (WebApiServer.Received.Last()["character_uuid"], WebApiServer.Received.Last()["account_token"]));
            }
            finally
            {
                WebApiServer.Stop();
            }
        }

        [Fact]
        public void AssetBundleManagerLoadsABundleFromTheServerCheckVersionNamesOrReportsAMissingManifest()
        {
            string dataPath = Application.persistentDataPath;
            StartWebApi();
            try
            {
                var manager = AssetBundleManager.Instance;
                bool? ready = null;
                manager.URL = WebApiServer.BaseUrl + "assetbundle/";   // as check_version answers
                // Removing the manifest handler makes the manifest download fail.
                WebApiServer.Handlers.TryRemove("assetbundle/asset_bundle/download/Windows/Windows", out _);
                manager.StartCoroutine(manager.Initialize(ok => ready = ok));
                Assert.True(EngineLoop.RunUntil(() => ready != null));
                // Initialize reports false through its callback instead of throwing.
                Assert.False(ready);   // no manifest on the server

                // The manifest lists both hat and cap, but only hat is uploaded now; cap comes
                // later for the retry.
                WebApiServer.AddAssetBundle("Windows", "Windows", Setup.Zip("AssetBundleManifest.json", "{\"bundles\": {\"avatar/hat\": {}, \"avatar/cap\": {}}}"));
                WebApiServer.AddAssetBundle("Windows", "avatar/hat", Setup.Zip("hat.txt", "a red hat"));
                ready = null;
                // The same manager initialises again once the manifest exists, and this time
                // reports true.
                manager.StartCoroutine(manager.Initialize(ok => ready = ok));
                Assert.True(EngineLoop.RunUntil(() => ready != null));
                Assert.True(ready);

                TextAsset hat = null;
                manager.StartLoadAssetBundle<TextAsset>("avatar/hat", asset => hat = asset);
                Assert.True(EngineLoop.RunUntil(() => hat != null));
                Assert.Equal("a red hat", hat.text);
                // The download path is built from the platform and the bundle name, and the
                // request carries the engine's version.
                Assert.Contains(WebApiServer.Received, r => r.Api == "assetbundle/asset_bundle/download/Windows/avatar/hat" && r["unity_version"] == "Unity2019");
                Assert.False(AssetBundleCache.Contains("avatar/hat"));   // unloaded once handed over

                // A bundle the server does not have yet: its error popup, and Retry loads it anew once it is there.
                UiAccountTests.Popups();
                TextAsset cap = null;
                manager.StartLoadAssetBundle<TextAsset>("avatar/cap", asset => cap = asset);
                Assert.True(EngineLoop.RunUntil(Delta.Ui.Common.ErrorPopup.IsShowErrorPopup));
                // The bundle is added only after the error popup is up, so what Retry loads must
                // be fetched anew.
                WebApiServer.AddAssetBundle("Windows", "avatar/cap", Setup.Zip("cap.txt", "a blue cap"));
                // Button2 is the popup's Retry button.
                UiAccountTests.Click(UnityEngine.Object.FindObjectOfType<Delta.Ui.Common.ErrorPopup>().transform.Find("bg1/Button2"));
                Assert.True(EngineLoop.RunUntil(() => cap != null));
                Assert.Equal("a blue cap", cap.text);
            }
            finally
            {
                // Every assetbundle handler is removed so that later tests start with none of
                // these bundles.
                foreach (var api in WebApiServer.Handlers.Keys.Where(k => k.StartsWith("assetbundle/"))) WebApiServer.Handlers.TryRemove(api, out _);
                WebApiServer.Stop();
                Application.persistentDataPath = dataPath;
            }
        }

        [Fact]
        public void TheRoomsCastsAreRegisteredOnceTheirStylesBundleIsGivenUp()
        {
            string dataPath = Application.persistentDataPath;
            StartWebApi();
            try
            {
                var manager = AssetBundleManager.Instance;
                manager.URL = WebApiServer.BaseUrl + "assetbundle/";
                // The manifest names the idol effect bundle, but the server is given no such file,
                // so loading it fails.
                WebApiServer.AddAssetBundle("Windows", "Windows", Setup.Zip("AssetBundleManifest.json", "{\"bundles\": {\"cast_effect/idol\": {}}}"));
                bool? ready = null;
                manager.StartCoroutine(manager.Initialize(ok => ready = ok));
                // Unlike the manifest check above, this waits for true, because the manifest is
                // present.
                Assert.True(EngineLoop.RunUntil(() => ready == true));
                UiAccountTests.Popups();

                // room/allow's casts: usr_7 in the style Idol, whose effect bundle the server does not have; its error popup cancelled.
                Delta.Ui.World.CastManager.Instance.Initialize(new[] { new CastInfo { characterUuid = "usr_7", mstTipEquipmentId = 3, tipValue = 10, level = 1 } },
                    new[] { new CastStyleData { mstTipEquipmentId = 3, name = "Idol", assetBundlePath = "idol" } }, new CastLevelData[0]);
                Assert.True(EngineLoop.RunUntil(Delta.Ui.Common.ErrorPopup.IsShowErrorPopup));
                UiAccountTests.Click(UnityEngine.Object.FindObjectOfType<Delta.Ui.Common.ErrorPopup>().transform.Find("bg1/Button1"));
                // The cast is registered in its style all the same, without its effects.
                Assert.True(EngineLoop.RunUntil(() => Delta.Ui.World.CastManager.Instance.GetCastStyleName("usr_7") == "Idol", 5));
            }
            finally
            {
                foreach (var api in WebApiServer.Handlers.Keys.Where(k => k.StartsWith("assetbundle/"))) WebApiServer.Handlers.TryRemove(api, out _);
                WebApiServer.Stop();
                Application.persistentDataPath = dataPath;
            }
        }

        [Fact]
        public void WebviewControlOpensAPageInTheBrowserAndWalksItsHistory()
        {
            AppStarter.device = DeviceTypeManager.Device.Pc;
            _ = DeviceTypeManager.Instance;
            EngineLoop.RunFrames(2);   // the rig starts and points the device manager at its camera
            var webview = WebviewControl.Instance;
            // HelpURL resolves under this server URL, as the StartsWith check below shows.
            webview.ServerURL = "http://127.0.0.1/webview/";
            webview.Initialized();
            bool closed = false;

            webview.WebviewIndicate(webview.HelpURL, () => closed = true);
            var browser = webview.IndicateAreaObj.GetComponentInChildren<ZenFulcrum.EmbeddedBrowser.Browser>();
            Assert.True(webview.isDispWebview);
            // Showing the webview turns off move control, so input goes to the page.
            Assert.False(Delta.Device.MoveController.Instance.EnableControl);
            Assert.StartsWith("http://127.0.0.1/webview/", browser.Url);
            Assert.Equal(new Vector2(960, 486), browser.Size);   // 960 wide at the area's 1920 x 972 (less the header)

            webview.UrlUpdate(webview.ContactURL);
            // UrlUpdate only sets the address; UrlLoad navigates to it and adds it to the history
            // that GoBack and GoForward walk.
            webview.UrlLoad();
            webview.GoBack();
            Assert.Equal(webview.HelpURL, browser.Url);
            webview.GoForward();
            Assert.Equal(webview.ContactURL, browser.Url);

            webview.Close();
            // Close calls the callback given when the page was shown, then clears the display flag
            // and removes the area object.
            Assert.True(closed);
            Assert.False(webview.isDispWebview);
            Assert.Null(webview.IndicateAreaObj);
        }

        [Fact]
        public void CameraModeManagerSwitchesModesTurningTheOldCameraOffAFrameLater()
        {
            // The PC rig, which holds the camera mode manager with its modes; the move manager sets it up on the rig's camera a second on.
            AppStarter.device = DeviceTypeManager.Device.Pc;
            _ = DeviceTypeManager.Instance;
            _ = MoveManager.Instance;
            // Six frames at 0.25 s make 1.5 s, past the second after which the camera is set up.
            EngineLoop.RunFrames(6);
            var manager = CameraModeManager.Instance;
            // The camera mode manager lives under the rig that the device manager created.
            Assert.Same(DeviceTypeManager.Instance.transform, manager.transform.root);
            var authority = manager.transform.Find("AuthorityCameraMode").GetComponent<AuthorityCameraMode>();
            var noMove = manager.transform.Find("NoMoveCameraMode").GetComponent<NoMoveCameraMode>();
            var brain = manager.AvatarCamera.GetComponent<global::Cinemachine.CinemachineBrain>();
            Assert.Equal(CameraMode.Normal, CameraModeManager.CurrentCameraMode);

            manager.ChangeCameraMode(CameraMode.Authority);
            // The new mode becomes current and its object is active at once, before the switch has
            // settled.
            Assert.Same(authority, CameraModeManager.GetCurrentCameraModeInstance());
            Assert.True(authority.gameObject.activeSelf);
            // isCameraChanging stays true until the old camera is turned off, two frames later.
            Assert.True(manager.isCameraChanging);
            EngineLoop.RunFrames(2);
            Assert.False(manager.isCameraChanging);
            // The Cinemachine brain is enabled once the switch has settled.
            Assert.True(brain.enabled);

            manager.ChangeCameraMode(CameraMode.NoMove);
            Assert.True(authority.gameObject.activeSelf);   // until the brain has taken the new camera
            EngineLoop.RunFrames(2);
            Assert.False(authority.gameObject.activeSelf);
            Assert.True(noMove.gameObject.activeSelf);
            Assert.True(brain.enabled);

            manager.ChangeToNormalCameraMode();
            Assert.Equal(CameraMode.Normal, CameraModeManager.CurrentCameraMode);
            // ChangeToNormalCameraMode returns to Normal, and the current instance is the normal
            // mode component.
            Assert.IsType<NormalCameraMode>(manager.CurrentCameraModeInstance);
        }

        [Fact]
        public void SoundPlaysAnSeByItsMixerGroupOnceAFrameFromThePoolAndSetsClampedVolumes()
        {
            var audio = IWAudioManager.Instance;
            IWSound.PlaySe("se_applause_8_people");
            IWSound.PlaySe("se_applause_8_people");   // the same SE again in the same frames is dropped
            // Only one player took the repeated SE.
            var played = Assert.Single(audio.seIWAudioPlayer);
            Assert.True(played.audioSource.isPlaying);
            Assert.Equal(AudioType.SE, audio.GetAudioType(played.audioSource));

            // Four frames at 0.25 s make 1 s, past the end of the 0.5 s clip.
            EngineLoop.RunFrames(4);   // the 0.5 s clip ends: the player goes back to the pool
            Assert.Empty(audio.seIWAudioPlayer);
            Assert.False(played.gameObject.activeSelf);
            IWSound.PlaySe("se_applause_8_people");
            // The next play takes the same pooled player out again instead of creating a new one.
            Assert.Same(played, Assert.Single(audio.seIWAudioPlayer));

            IWSound.SetMixerVolume(AudioType.SE, 50);
            IWSound.SetMixerVolume(AudioType.Master, -100);
            // The mixer levels are clamped: SE set to 50 reads back 20, Master set to -100 reads
            // back -80, while MasterVolume keeps the -100 it was given.
            Assert.Equal((20f, -80f, -100f), (IWSound.GetMixerVolume(AudioType.SE), IWSound.GetMixerVolume(AudioType.Master), audio.MasterVolume));
        }
    }
}
