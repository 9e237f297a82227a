using System;
using System.Linq;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using Servers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// 004's popups and account screens: title, account and login popups, profile, options; driven through
    /// the screens' own controllers against the web API stand-in on 127.0.0.1.
    /// </summary>
    [Collection("engine")]
    public class UiAccountTests : IDisposable
    {
        readonly System.Collections.Generic.List<string> logs = new System.Collections.Generic.List<string>();
        string Log => string.Join("\n", logs);
        void OnLog(string message, string stack, LogType type) { if (type != LogType.Log) logs.Add(type + ": " + message); }

        readonly string persistentDataPath = Application.persistentDataPath;
        readonly AppConfig.FlowType flowType = AppConfig.flowType;
        readonly bool osChecked = OSVersionChecker.versionChecked;

        public UiAccountTests()
        {
            Application.logMessageReceived += OnLog;
            EngineLoop.Reset();
            EngineLoop.TimeStep = 0.1f;
            ErrorPopup.Clear();
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid == "usr_7");
            WebApiServer.NgWords.Clear();
            WebApiServer.WhiteWords.Clear();
            WebApiServer.SavedOptions.Clear();
            WebApiServer.MaintenanceTime = null;
            WebApiServer.Stop();
            WorldServer.Stop();
            VoiceServer.Stop();
            Application.persistentDataPath = persistentDataPath;
            AppConfig.flowType = flowType;
            OSVersionChecker.versionChecked = osChecked;
            UnityEngine.SceneManagement.SceneManager.Scenes.Remove(Start.Program.FirstScene);
            Singleton<ApplicationLanguage>.Instance.LanguageSetup();
        }

        /// <summary>The web API stand-in on a free port, reached as the client's HTTP proxy (the start's own), and the start's connection settings.</summary>
        static void StartWebApi()
        {
            Start.Program.StartServers();
            WebRequestManager.URLtype = WebRequestManager.ConnectURLtype.Dev;
            WebRequestManager.SSLEnabled = false;
            AppConfig.projectId = AppConfig.ProjectId.Delta;
        }

        static Text TextAt(Component root, string path) => root.transform.Find(path).GetComponent<Text>();

        /// <summary>A press as the event system gives it: pointer down, up, click on the object.</summary>
        internal static void Click(Component c)
        {
            // Input runs on the main thread as in a frame: an async void handler it starts resumes there, and the test
            // does not wait for one that outlives it (xunit waits for every async void its own context sees).
            var prev = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(EngineLoop.Context);
            try
            {
                var data = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute(c.gameObject, data, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.Execute(c.gameObject, data, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(c.gameObject, data, ExecuteEvents.pointerClickHandler);
            }
            finally { System.Threading.SynchronizationContext.SetSynchronizationContext(prev); }
        }

        /// <summary>
        /// What the app's start (AppStarter) has set up before any screen: the device choice and the device rig's camera
        /// (the loading screen's fade sits on it), save data in a fresh folder, texts, thumbnails, the popup manager from
        /// its prefab, the user info holder; then a frame so their Start has run.
        /// </summary>
        internal static PopupManager Popups()
        {
            AppStarter.device = DeviceTypeManager.Device.Pc;
            DeviceTypeManager.Instance.Camera_ = new GameObject("Camera").AddComponent<Camera>();
            DeviceTypeManager.Instance.Camera_.transform.SetParent(MoveController.Instance.transform);
            Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ui-account-" + Guid.NewGuid().ToString("N"));
            SaveDataManager.Initialize();
            Singleton<ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.Japanese);
            Singleton<LocalizeTextManager>.Instance.Initialize();
            Delta.Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/PopUp/PopupManager") as GameObject));
            PopupManager.Instance.Initialize();
            _ = Delta.Avatar.UserInfoManager.Instance;
            ErrorPopup.Clear(); // a fresh run has no error popup up
            EngineLoop.RunFrames(1);
            return PopupManager.Instance;
        }

        [Fact]
        public void PopupsOpenCloseAndRunTheirButtons()
        {
            var popups = Popups();

            // Two-button popup: the second button runs its callback and closes the popup.
            string pressed = null;
            var two = popups.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button");
            two.Initialize("title", "body", new Common2ButtonPopup.Param("yes", () => pressed = "yes"), new Common2ButtonPopup.Param("no", () => pressed = "no"));
            EngineLoop.RunFrames(3);
            Assert.Same(two, popups.GetPopup());
            Assert.Equal("body", two.transform.Find("Body").GetComponent<Text>().text);
            Click(two.transform.Find("Button2").GetComponent<UiColliderCallbacker>());
            EngineLoop.RunFrames(3);
            Assert.Equal("no", pressed);
            Assert.True(two == null);
            Assert.True(popups.GetPopup() == null);

            // Error popup: message and code shown, its button runs the action and closes it.
            bool retried = false;
            var error = ErrorPopup.CreateTypeAPI("broken", 1234);
            error.RetryButtonSetting(_ => retried = true);
            EngineLoop.RunFrames(3);
            Assert.True(ErrorPopup.IsShowErrorPopup());
            Assert.Contains("1234", error.transform.Find("bg1/Title").GetComponent<Text>().text);
            Assert.Equal("broken", error.transform.Find("bg1/Body").GetComponent<Text>().text);
            Click(error.transform.Find("bg1/Button1"));
            EngineLoop.RunFrames(3);
            Assert.True(retried);
            Assert.False(ErrorPopup.IsShowErrorPopup());
            Assert.True(error == null);

            // Its continue layout: the second button goes back to the title and runs the caller's handler on the way.
            bool backed = false;
            UnityEngine.SceneManagement.SceneManager.Scenes[Start.Program.FirstScene] = () => { };
            error = ErrorPopup.CreateTypeAPI("broken", 1234);
            error.ContinueButtonSetting(_ => { }, _ => backed = true);
            EngineLoop.RunFrames(3);
            Click(error.transform.Find("bg1/Button2"));
            Assert.True(EngineLoop.RunUntil(() => backed, 5));

            // Toast: shown, then hidden once its time is up.
            Assert.True(ToastMessageManager.Setup());
            var toast = ToastMessageManager.Instance;
            toast.Show("hello", 1f);
            var window = toast.transform.Find("Window");
            EngineLoop.RunFrames(5);
            Assert.True(window.gameObject.activeSelf);
            Assert.Equal("hello", window.Find("Message").GetComponent<Text>().text);
            EngineLoop.RunFrames(20);
            Assert.False(window.gameObject.activeSelf);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TitleChecksVersionAndMaintenanceKeepsTheLoginModeChoiceAndSwitchesTheLanguage()
        {
            StartWebApi();
            WebApiServer.MaintenanceTime = Tuple.Create(new DateTime(2026, 1, 2, 3, 0, 0), new DateTime(2026, 1, 2, 5, 30, 0));
            AppConfig.flowType = AppConfig.FlowType.Ticket;
            OSVersionChecker.versionChecked = true; // this run's OS warning already answered
            Popups();
            Delta.Avatar.UserInfoManager.Instance.UserInfo.DeviceInfo.SavePrefs(); // a device that has agreed to the terms before

            // The title scene opens its screen and checks the version: under maintenance it says so, with the times.
            Start.Program.BuildTitleScene();
            Assert.True(EngineLoop.RunUntil(() => TitleUi.Instance && TitleUi.Instance.GetComponent<Canvas>().enabled, 10), Log);
            var title = TitleUi.Instance;
            Assert.Contains(WebApiServer.Received, r => r.Api == "check_version");
            Assert.True(title.transform.Find("Maintenance").gameObject.activeSelf);
            Assert.Contains("2026-01-02 03:00", TextAt(title, "Maintenance/Body").text);
            Assert.Contains("2026-01-02 05:30", TextAt(title, "Maintenance/Body").text);

            // Maintenance over: the title's own re-check closes the notice.
            WebApiServer.MaintenanceTime = null;
            title.UpdateMaintenance();
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk ok && ok.phase == PopupBase.Phase.View, 10));
            Assert.False(title.transform.Find("Maintenance").gameObject.activeSelf);
            var over = PopupManager.Instance.GetPopup();
            Assert.Equal("メンテナンスは終了しました。", TextAt(over, "Body").text);
            Click(over.transform.Find("Ok").GetComponent<UiColliderCallbacker>());
            Assert.True(EngineLoop.RunUntil(() => over == null, 5));
            EngineLoop.RunFrames(1); // the popup layer ends its close

            // The login mode choice (its button hidden in this flow) flips the mode and is kept in the saved settings.
            var devices = DeviceTypeManager.Instance;
            devices.accountRegistrationMode = DeviceTypeManager.AccountRegistrationMode.Auto;
            title.ChangeLoginMode();
            EngineLoop.RunFrames(2);
            // A device new to this mode is asked to agree to the terms again before it may log in.
            var terms = Assert.IsType<PopupCheckTermsOfService>(PopupManager.Instance.GetPopup());
            Assert.False(title.startLoginButton.activeSelf);
            Click(terms.transform.Find("ServiceCheck"));
            Click(terms.transform.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => title.startLoginButton.activeSelf, 5), Log);
            Assert.Equal(DeviceTypeManager.AccountRegistrationMode.Manual, devices.accountRegistrationMode);
            Assert.Equal((int)DeviceTypeManager.AccountRegistrationMode.Manual, SaveDataManager.GetInt_Environment("DeltaAccountRegistrationMode", 1));
            Assert.Equal("LoginMode : Manual", TextAt(title, "LoginMode/Text").text);

            // The language setting's English choice switches the title, and the texts read from Resources after it;
            // asked again in English, the choice lays its text out in English lines (by its text's font) and opens.
            title.ChangeLanguageSetting();
            Click(Showing<Common2ButtonPopup>(PopupManager.Instance).transform.Find("Button1").GetComponent<UiColliderCallbacker>());
            Assert.True(EngineLoop.RunUntil(() => TextAt(title, "LanguageSetting/Text").text == "Language Setting", 5));
            title.ChangeLanguageSetting();
            var again = Showing<Common2ButtonPopup>(PopupManager.Instance);
            Assert.StartsWith("Please select your language.", TextAt(again, "Body").text);
            Click(again.transform.Find("Button1").GetComponent<UiColliderCallbacker>());
            Assert.True(EngineLoop.RunUntil(() => again == null, 5));

            // A check the server answers with an error shows it, with its code, and goes back to the start.
            WebApiServer.Errors["check_version"] = new WebApiError(-1234, "text_system_error_webrequestmanager_2_1");
            title.UpdateMaintenance();
            var error = Showing<ErrorPopup>(PopupManager.Instance);
            Assert.Equal("Error (-1234)", TextAt(error, "bg1/Title").text);
            Assert.Equal("Back to title", TextAt(error, "bg1/Button1/Text").text);
            bool backToStart = false;
            UnityEngine.SceneManagement.SceneManager.Scenes[Start.Program.FirstScene] = () => backToStart = true;
            Click(error.transform.Find("bg1/Button1"));
            Assert.True(EngineLoop.RunUntil(() => backToStart, 5), Log);
            Assert.Empty(EngineLoop.Errors);
        }
    
        /// <summary>What a camera pointed at a QR code of the text would see: the code, black on white, mid-frame (rows from the bottom, as Unity's).</summary>
        static Color32[] CameraSeeing(string text, int width, int height)
        {
            var code = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 400, 400);
            var frame = new Color32[width * height];
            var white = new Color32(255, 255, 255, 255);
            for (int i = 0; i < frame.Length; i++) frame[i] = white;
            int left = (width - code.Width) / 2, top = (height - code.Height) / 2;
            for (int y = 0; y < code.Height; y++)
                for (int x = 0; x < code.Width; x++)
                    if (code[x, y]) frame[(height - 1 - (top + y)) * width + left + x] = new Color32(0, 0, 0, 255);
            return frame;
        }

        [Fact]
        public void ReadQRCodeDecodesTheCameraPictureAndOpensItsLink()
        {
            var popups = Popups();
            WebCamTexture.FrameSource = (device, w, h) => CameraSeeing("https://tickets.example/event/EV-4711", w, h);
            string link = null;
            ImaginationOverflow.UniversalDeepLinking.LinkActivationHandler listen = l => link = l.Uri;
            ImaginationOverflow.UniversalDeepLinking.DeepLinkManager.Instance.LinkActivated += listen;
            try
            {
                var title = UnityEngine.Object.Instantiate(Resources.Load("Prefab/Title/Title 2d") as GameObject);
                var reader = title.GetComponentInChildren<ReadQRCode>(true);
                reader.Open();

                // The reader decodes the camera's picture on its worker and asks before following what it read.
                Assert.True(EngineLoop.RunUntil(() => popups.GetPopup() is Common2ButtonPopup p && p.phase == PopupBase.Phase.View, 10), Log);
                var ask = popups.GetPopup();
                Assert.Equal("https://tickets.example/event/EV-4711", TextAt(ask, "Body").text);
                Click(ask.transform.Find("Button1").GetComponent<UiColliderCallbacker>());
                Assert.True(EngineLoop.RunUntil(() => link != null, 5));
                Assert.Equal(UniversalDeepLinkManager.URLScheme + "?ec=EV-4711", link);
                Assert.False(reader.gameObject.activeSelf);
            }
            finally
            {
                WebCamTexture.FrameSource = null;
                ImaginationOverflow.UniversalDeepLinking.DeepLinkManager.Instance.LinkActivated -= listen;
            }
        }

        [Fact]
        public void ALinksTokenArrivesAsTheSiteEscapedIt()
        {
            // A token in the base64 alphabet, its '+', '/' and '=' padding escaped in the link.
            SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.LinkActivated(new ImaginationOverflow.UniversalDeepLinking.LinkActivation(UniversalDeepLinkManager.URLScheme + "?token=wt%2Bx%2Fy%3D%3D"));
            Assert.Equal("wt+x/y==", UniversalDeepLinkManager.GetParameter(UniversalDeepLinkManager.TokenKey));
        }
    
        /// <summary>An account the server knows, logged in on the client (what a login leaves behind).</summary>
        static WebApiServer.Account LoggedIn(string mail, string password)
        {
            var a = new WebApiServer.Account { characterId = 7, characterUuid = "usr_7", accountToken = "token7", mail = mail, password = password, mailValidated = true };
            WebApiServer.Accounts.Add(a);
            Delta.Avatar.UserInfoManager.Instance.UserInfo.SetLoginData(new Delta.Avatar.LoginInfomation { characterUuid = a.characterUuid, accountToken = a.accountToken });
            SaveDataManager.SetString_Environment("AccountToken", a.accountToken);
            return a;
        }

        static void CloseAll(PopupManager popups)
        {
            bool closed = false;
            popups.CloseAllPopup(() => closed = true);
            Assert.True(EngineLoop.RunUntil(() => closed, 5));
        }

        static T Showing<T>(PopupManager popups) where T : PopupBase
        {
            Assert.True(EngineLoop.RunUntil(() => popups.GetPopup() is T p && p.phase == PopupBase.Phase.View, 5), "no " + typeof(T).Name + " showing");
            return (T)popups.GetPopup();
        }

        [Fact]
        public void AccountPopupsRefuseEmptyFieldsAndSendValidEntries()
        {
            StartWebApi();
            var popups = Popups();
            var account = LoggedIn("user@example.com", "secret1");

            // Login mode choice: the second button runs its own choice.
            string mode = null;
            popups.OpenPopup<SelectLoginModePopup>(UIPrefabPath.SelectLoginModePopup).Initialize(new SelectLoginModePopup.Param(() => mode = "auto"), new SelectLoginModePopup.Param(() => mode = "manual"));
            Click(Showing<SelectLoginModePopup>(popups).transform.Find("Button2").GetComponent<UiColliderCallbacker>());
            Assert.True(EngineLoop.RunUntil(() => mode != null, 5));
            Assert.Equal("manual", mode);

            // Account deletion: nothing typed or two different passwords leave the button off; a wrong password is refused by the server.
            var delete = popups.OpenPopup<PopupDeleteAccount>("Prefab/Menu/PopUp/AccountDeletePopup");
            var button = delete.transform.Find("Delete").GetComponent<Button>();
            InputField pass1 = delete.transform.Find("Pass1").GetComponent<InputField>(), pass2 = delete.transform.Find("Pass2").GetComponent<InputField>();
            Showing<PopupDeleteAccount>(popups);
            Assert.False(button.interactable);
            (pass1.text, pass2.text) = ("wrong12", "wrong13");
            EngineLoop.RunFrames(1);
            Assert.False(button.interactable);
            Assert.True(delete.transform.Find("Pass2/Error1").gameObject.activeSelf);
            pass2.text = "wrong12";
            EngineLoop.RunFrames(1);
            Assert.True(button.interactable);
            delete.OnDelete();
            Click(Showing<Common2ButtonPopup>(popups).transform.Find("Button1").GetComponent<UiColliderCallbacker>());
            var failed = Showing<PopupCommonOk>(popups);
            Assert.Contains(WebApiServer.Received, r => r.Api == "account/delete" && r["account_password"] == "wrong12");
            Assert.Contains(account, WebApiServer.Accounts);
            Click(failed.transform.Find("Ok").GetComponent<UiColliderCallbacker>());
            Assert.True(EngineLoop.RunUntil(() => failed == null, 5));
            Assert.Equal(("", ""), (pass1.text, pass2.text));

            // The right password deletes the account and what this device kept of it.
            (pass1.text, pass2.text) = ("secret1", "secret1");
            EngineLoop.RunFrames(1);
            delete.OnDelete();
            Click(Showing<Common2ButtonPopup>(popups).transform.Find("Button1").GetComponent<UiColliderCallbacker>());
            Assert.True(EngineLoop.RunUntil(() => !WebApiServer.Accounts.Contains(account), 5), Log);
            Showing<PopupCommonOk>(popups);
            Assert.Equal("", SaveDataManager.GetString_Environment("AccountToken", ""));
            CloseAll(popups);

            // Sign-in: the entry popup leads to the login popup, which refuses an empty address or a short password.
            var entry = popups.OpenPopup<PopupEntryAccount>("Prefab/Menu/PopUp/AccountEntryPopup");
            entry.Initialize(true);
            Showing<PopupEntryAccount>(popups).MoveLogin();
            var login = Showing<PopupLoginAccount>(popups);
            InputField mail = login.transform.Find("Mail/Address").GetComponent<InputField>(), password = login.transform.Find("Mail/Password").GetComponent<InputField>();
            password.text = "secret1";
            login.LoginMiviVik();
            Assert.True(login.transform.Find("Mail/AddressEmpty").gameObject.activeSelf);
            Assert.Equal("", password.text);
            (mail.text, password.text) = ("user@example.com", "abc");
            login.LoginMiviVik();
            Assert.False(login.transform.Find("Mail/AddressEmpty").gameObject.activeSelf);
            Assert.True(login.transform.Find("Mail/PasswordOut").gameObject.activeSelf);
            Assert.Same(login, popups.GetPopup());

            // A valid entry is kept for the main scene's login, which the popup moves on to.
            password.text = "secret1";
            login.LoginMiviVik();
            var kept = Delta.Avatar.UserInfoManager.Instance.UserInfo.linkLoginData;
            Assert.Equal(("user@example.com", "secret1"), (kept.accountName, kept.accountPassword));
            Assert.True(EngineLoop.RunUntil(() => SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main, 10), Log);
        }
    
        [Fact]
        public void ProfileShowsMyProfileAndSavesANameEdit()
        {
            StartWebApi();
            WebApiServer.NgWords.Add("bad");
            WebApiServer.WhiteWords.Add("badminton");
            var popups = Popups();
            _ = (bool)WordChecker.Instance; // made by the start's version check: it fetches the word lists
            Assert.True(EngineLoop.RunUntil(() => WordChecker.Verify("ok"), 5));
            var account = LoggedIn("user@example.com", "secret1");
            account.name = "Alice";
            var users = Delta.Avatar.UserInfoManager.Instance;
            var profiles = ProfilePageDataManager.Instance;

            // My profile as the server has it.
            bool loaded = false;
            users.GetMyProfileData(() => loaded = true);
            profiles.RequestProfile(account.characterUuid);
            Assert.True(EngineLoop.RunUntil(() => loaded && profiles.MyData.Character != null, 5), Log);
            Assert.Equal("Alice", users.myProfileData.accountName);

            // The name edit shows the name, refuses a blank or an NG word, and saves a good one.
            PopupBase Rename(string name)
            {
                var edit = popups.OpenPopup<PopupProfileNameEdit>("Prefab/Menu/PopUp/ProfileNameEditPopup");
                edit.Initialize(profiles.MyData.Character.name);
                Showing<PopupProfileNameEdit>(popups);
                var input = edit.transform.Find("Input").GetComponent<InputField>();
                Assert.Equal(profiles.MyData.Character.name, input.text);
                input.text = name;
                Click(edit.transform.Find("Button1").GetComponent<UiColliderCallbacker>());
                Assert.True(EngineLoop.RunUntil(() => edit == null, 5));
                EngineLoop.RunFrames(3);
                return popups.GetPopup();
            }
            Assert.Equal("text_ui_profile_error_rename_blank", TextAt(Assert.IsType<PopupCommonOk>(Rename("")), "Body").text);
            CloseAll(popups);
            Assert.Equal("text_ui_profile_error_input_ngword", TextAt(Assert.IsType<PopupCommonOk>(Rename("bad guy")), "Body").text);
            CloseAll(popups);
            Assert.DoesNotContain(WebApiServer.Received, r => r.Api == "profile/edit");

            Rename("badminton Bob");
            Assert.True(EngineLoop.RunUntil(() => profiles.MyData.Character.name == "badminton Bob", 5), Log);
            Assert.Equal("badminton Bob", account.name);
            loaded = false;
            users.GetMyProfileData(() => loaded = true);
            Assert.True(EngineLoop.RunUntil(() => loaded, 5));
            Assert.Equal("badminton Bob", users.myProfileData.accountName);
        }
    
        [Fact]
        public void OptionsChangeASettingThatSaveDataKeeps()
        {
            // The main scene after the app's start, logged in, its menu up; the game menu opened on its options page by the app's call.
            using var run = new Setup.NewRun();
            StartWebApi();
            WebApiTests.LogIn();
            Assert.True(EngineLoop.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.IsInitialized, 20), Log);
            var account = WebApiServer.Accounts.Single(a => a.characterUuid == Delta.Avatar.UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Option);
            var option = (MenuOption)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Option);
            Assert.True(option.gameObject.activeInHierarchy);
            EngineLoop.RunFrames(1);
            Transform Row(string name) => option.transform.Find("OptionMenu/Content/" + name);

            // Reversed camera Y, on the camera tab: the camera follows at once and the setting is written to this user's save data.
            Click(option.transform.Find("OptionMenu/Tabs/Camera"));
            EngineLoop.RunFrames(1);
            Click(Row("cam_CameraYReverse/On"));
            Assert.Equal(-1f, MoveController.Instance.ReverseCam.y);
            SaveDataManager.GetBool_UserData("usr_other", "OptionCameraYReverse"); // another user's data in between: ours comes back from its file
            Assert.True(SaveDataManager.GetBool_UserData(account.characterUuid, "OptionCameraYReverse"));
            // Its angle speed slider moved to half: the camera turns at that speed, shown and written to this user's save data.
            Row("cam_AngleSpeed/Slider").GetComponent<Slider>().value = 0.5f;
            Assert.Equal((0.5f, "0.50"), (MoveManager.Instance.mouseSpeed, Row("cam_AngleSpeed/Value").GetComponent<Text>().text));
            Assert.Equal(50, SaveDataManager.GetInt_UserData(account.characterUuid, "OptionCameraAngleSpeed", 100));

            // Online status hidden: kept locally, and sent to the server when the settings view is saved.
            Click(option.transform.Find("OptionMenu/Tabs/System"));
            Click(Row("sys_OnlineStatus/Off"));
            bool saved = false;
            MenuOption.SaveViewSetting(() => saved = true);
            Assert.True(EngineLoop.RunUntil(() => saved, 5), Log);
            Assert.Equal("2", WebApiServer.SavedOptions[account.characterUuid]["online_public_status"]); // private
            Assert.False(SaveDataManager.GetBool_UserData(account.characterUuid, "OptionShowOnlineStatus", true));

            // Nothing changed: saving the view sends nothing more.
            int calls = WebApiServer.Received.Count(r => r.Api == "option/save");
            MenuOption.SaveViewSetting(() => saved = true);
            EngineLoop.RunFrames(5);
            Assert.Equal(calls, WebApiServer.Received.Count(r => r.Api == "option/save"));
        }
    }
}
