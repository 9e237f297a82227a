using System;
using System.IO;
using System.Linq;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using Delta.Webview;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;

namespace Delta.Tests
{
    /// <summary>Accounts, title, options and web pages, from the title and main scene start/ builds.</summary>
    [Collection("engine")]
    public class AccountTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();

        public AccountTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            run.Dispose();
        }

        static string Diag() => WebApiTests.Diag();
        static PopupBase Popup => PopupManager.Instance.GetPopup();
        static string Text(Component c, string path) => c.transform.Find(path).GetComponent<Text>().text;

        static T Showing<T>() where T : PopupBase
        {
            Assert.True(EngineLoop.RunUntil(() => Popup is T p && p.phase == PopupBase.Phase.View, 10), Diag());
            return (T)Popup;
        }

        static void Type(Component popup, string path, string text) => popup.transform.Find(path).GetComponent<InputField>().text = text;

        /// <summary>A ticket-flow build's title screen up: its OS warning's OK pressed (the first title of the process warns).</summary>
        static void TicketTitleUp()
        {
            Assert.True(EngineLoop.RunUntil(() => Popup is Common3ButtonPopup p && p.phase == PopupBase.Phase.View || Start.Program.TitleScreenUp(), 20), Diag());
            if (Popup is Common3ButtonPopup warning) UiAccountTests.Click(warning.transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(Start.Program.TitleScreenUp, 20), Diag());
        }

        /// <summary>A ticket-flow build's start on a new device, the terms agreed to on its title.</summary>
        static void TicketTitle()
        {
            WebApiTests.StartApp(AppConfig.FlowType.Ticket);
            TicketTitleUp();
            Setup.AgreeToTheTerms();
        }

        static string NewMail() => Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

        /// <summary>The login popup's mail login with the password (the address as given, else as the popup keeps it).</summary>
        static void MailLogin(string password, string mail = null)
        {
            var login = Showing<PopupLoginAccount>();
            if (mail != null) Type(login, "Mail/Address", mail);
            Type(login, "Mail/Password", password);
            UiAccountTests.Click(login.transform.Find("Mail/Login"));
        }

        /// <summary>The sign-up popup filled in and sent; the mail check popup it leads to.</summary>
        static T SignUp<T>(string mail, string password) where T : PopupBase
        {
            var entry = Showing<PopupEntryIW>();
            Type(entry, "Address", mail);
            Type(entry, "Password", password);
            Type(entry, "Confirmation", password);
            UiAccountTests.Click(entry.transform.Find("Entry"));
            return Showing<T>();
        }

        /// <summary>A ticket-flow build's guest login from its title's login popup: logged in (the main scene then asks the name).</summary>
        static void GuestLogin()
        {
            WebApiTests.StartApp(AppConfig.FlowType.Ticket);
            TicketTitleUp();
            WebApiTests.PressStartOnTheTitle();
            UiAccountTests.Click(Showing<PopupLoginAccount>().transform.Find("Mail/Guest/Login"));
            Assert.True(EngineLoop.RunUntil(() => !string.IsNullOrEmpty(WebApiTests.Login?.characterUuid), 20), Diag());
        }

        /// <summary>A guest logged in, its name given: the main scene's game menu on its ticket page.</summary>
        static void GuestInTheMenu()
        {
            GuestLogin();
            var name = Showing<PopupFirstStartNameSet>();
            Type(name, "Input", "Mika");
            UiAccountTests.Click(name.transform.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => MainMenu.Instance?.GameMenu?.menuTicketIns?.isEndInitTicketList_ == true, 20), Diag());
        }

        /// <summary>A guest's game menu (as GuestInTheMenu), its options' product page open; the page's rows.</summary>
        static Transform OptionsProductPage()
        {
            GuestInTheMenu();
            UiAccountTests.Click(MainMenu.Instance.GameMenu.transform.Find("MenuList/Option"));
            var option = UnityEngine.Object.FindObjectOfType<MenuOption>().transform;
            EngineLoop.RunFrames(2);
            UiAccountTests.Click(option.Find("OptionMenu/Tabs/Product"));
            return option.GetComponentsInChildren<Transform>().First(t => t.name == "prd_TermsOfService").parent;
        }

        /// <summary>The web page open (its URL) closed by its Close button: the page goes.</summary>
        static void CloseTheWebPage(string url)
        {
            Assert.True(EngineLoop.RunUntil(() => WebviewControl.Instance.IndicateAreaObj != null, 5), Diag());
            Assert.Equal(url, WebviewControl.Instance.IndicateAreaObj.GetComponentInChildren<Browser>().Url);
            UiAccountTests.Click(WebviewControl.Instance.IndicateAreaObj.transform.Find("Head/Title/ButtonArea/Close"));
            Assert.Null(WebviewControl.Instance.IndicateAreaObj);
        }

        [Fact]
        public void TermsPopupShowsTheServedTermsAndItsPolicyButtonOpensTheTermsPage()
        {
            WebApiTests.StartApp();
            Assert.True(EngineLoop.RunUntil(() => Popup is PopupCheckTermsOfService p && Text(p, "Title") != "", 10), Diag());
            var terms = Popup;
            Assert.Contains(WebApiServer.Terms.Values, t => t.title == Text(terms, "Title") && t.body.Replace("¥n", "\n") == Text(terms, "Body"));

            UiAccountTests.Click(terms.transform.Find("Policy"));
            Assert.False(PopupManager.Instance.gameObject.activeSelf);
            CloseTheWebPage(ProductURL.Instance.TermsOfService);
            Assert.True(PopupManager.Instance.gameObject.activeSelf);
            Assert.Same(terms, Popup);
        }

        [Fact]
        public void SignUpCreatesAnAccountWithItsMailNotValidatedAndAfterItsValidationLogsInAsItsCharacter()
        {
            TicketTitle();
            UiAccountTests.Click(TitleUi.Instance.signinButton.transform);
            string mail = NewMail();
            var check = SignUp<PopupEntryIWMailCheck>(mail, "secret1");
            var account = WebApiServer.Accounts.Single(a => a.mail == mail);
            Assert.Equal(("secret1", false), (account.password, account.mailValidated));

            UiAccountTests.Click(check.transform.Find("Resend"));
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api == "account/create_link_retry" && r["mail"] == mail), 5), Diag());
            UiAccountTests.Click(check.transform.Find("Ok"));
            // The address validated (its mail's link opened), its login is the new account's character.
            new System.Net.Http.HttpClient().GetStringAsync(WebApiServer.BaseUrl + "account/validate?account_name=" + mail).Wait();
            MailLogin("secret1", mail);
            Assert.True(EngineLoop.RunUntil(() => WebApiTests.Login?.characterUuid == account.characterUuid, 20), Diag());
        }

        [Fact]
        public void MailLoginIsRefusedUntilTheAddressIsValidatedThenLogsInAsItsCharacter()
        {
            var account = new WebApiServer.Account { characterId = 9100, characterUuid = "usr_" + Guid.NewGuid(), accountToken = "tok", mail = NewMail(), password = "secret1" };
            WebApiServer.Accounts.Add(account);
            WorldServer.Start(0);
            WebApiTests.StartApp(AppConfig.FlowType.Ticket);
            TicketTitleUp();
            WebApiTests.PressStartOnTheTitle();
            // Saved (its check), the address not yet validated: the main scene's login is refused and its notice shown; cancel goes back to the title.
            UiAccountTests.Click(Showing<PopupLoginAccount>().transform.Find("Mail/Save"));
            MailLogin("secret1", account.mail);
            var notice = Showing<Common2ButtonPopup>();
            Assert.True(EngineLoop.RunUntil(() => !Delta.Ui.Common.Loading.LoadManager.HasInstance, 10), Diag());
            UiAccountTests.Click(notice.transform.Find("Button2"));
            Assert.Contains(WebApiServer.Received, r => r.Api == "login_pc" && r["account_name"] == account.mail);
            TicketTitleUp();

            // The mail's validation link opened; the login popup keeps the saved address.
            new System.Net.Http.HttpClient().GetStringAsync(WebApiServer.BaseUrl + "account/validate?account_name=" + account.mail).Wait();
            UiAccountTests.Click(TitleUi.Instance.startLoginButton.transform);
            MailLogin("secret1");
            Assert.True(EngineLoop.RunUntil(() => WebApiTests.Login?.characterUuid == account.characterUuid, 20), Diag());
        }

        /// <summary>A ticket-flow build's login popup, its Google button pressed: the service's sign-in page open in the browser; the app's OK popup.</summary>
        static PopupCommonOk GoogleSignInPageOpen()
        {
            WebApiTests.StartApp(AppConfig.FlowType.Ticket);
            TicketTitleUp();
            WebApiTests.PressStartOnTheTitle();
            UiAccountTests.Click(Showing<PopupLoginAccount>().transform.Find("Social/Google"));
            var ok = Showing<PopupCommonOk>();
            Assert.StartsWith("https://signin.example/google?state=", Application.OpenedUrls.Last());
            return ok;
        }

        [Fact]
        public void ASocialSignInOfTheLoginPopupLinksTheServicesUserAndLogsInWithIt()
        {
            // The user signs in on the service's page; back in the app its OK, then the link's OK.
            var ok = GoogleSignInPageOpen();
            WebApiServer.SignInAtTheService(Application.OpenedUrls.Last(), "g-1001");
            UiAccountTests.Click(ok.transform.Find("Ok"));
            UiAccountTests.Click(Showing<Common2ButtonPopup>().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => !string.IsNullOrEmpty(WebApiTests.Login?.characterUuid), 20), Diag());
            Assert.Equal("g-1001", WebApiServer.Received.Single(r => r.Api == "login_social")["social_id"]);
            Assert.Equal(WebApiTests.Login.characterUuid, WebApiServer.SocialLinks["google/g-1001"].characterUuid);
        }

        [Fact]
        public void BackFromASocialSignInPageWhereNobodySignedInLogsNobodyInAndItsErrorGoesBackToTheTitle()
        {
            UiAccountTests.Click(GoogleSignInPageOpen().transform.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ErrorPopup>() != null, 10), Diag());
            var error = UnityEngine.Object.FindObjectOfType<ErrorPopup>();
            Assert.Equal("nobody has signed in at the service", Text(error, "bg1/Body"));
            UiAccountTests.Click(error.transform.Find("bg1/Button1"));
            TicketTitleUp();
            Assert.Equal("", WebApiTests.Login?.characterUuid ?? "");
            Assert.DoesNotContain(WebApiServer.Received, r => r.Api.StartsWith("social/create_link") || r.Api == "login_social");
        }

        [Fact]
        public void ABadlyFormedAddressAtSignUpAndAtTheMailLinkShowsTheServersErrorAndKeepsNoAccountOrLink()
        {
            // Sign-up from the title: refused with the server's notice; no account has the address.
            TicketTitle();
            UiAccountTests.Click(TitleUi.Instance.signinButton.transform);
            var error = SignUp<PopupCommonOk>("nao.ito-at-mail", "secret1");
            Assert.Equal("the mail address is badly formed", Text(error, "Body"));
            Assert.DoesNotContain(WebApiServer.Accounts, a => a.mail == "nao.ito-at-mail");
            UiAccountTests.Click(error.transform.Find("Ok"));
            Assert.Equal("nao.ito-at-mail", Showing<PopupEntryIW>().transform.Find("Address").GetComponent<InputField>().text);

            // A guest's mail link from the main menu: refused the same; the guest keeps no address.
            EngineLoop.Reset();
            Setup.NewProcess();
            GuestInTheMenu();
            UiAccountTests.Click(MainMenu.Instance.GameMenu.transform.Find("MenuList/LinkTicketCode"));
            UiAccountTests.Click(Showing<Common2ButtonPopup>().transform.Find("Button1"));
            Assert.Equal("the mail address is badly formed", Text(SignUp<PopupCommonOk>("nao.ito-at-mail", "secret1"), "Body"));
            Assert.Null(WebApiServer.Accounts.Single(a => a.characterUuid == WebApiTests.Login.characterUuid).mail);
        }

        [Fact]
        public void AStartWithTheSavedLoginLogsInAgainAsTheSameCharacter()
        {
            // A guest login of a ticket-flow build saves its character and account token.
            GuestLogin();
            string character = WebApiTests.Login.characterUuid;

            // Started again on the device: the title's token check passes and the main scene logs in with the saved pair.
            EngineLoop.Reset();
            Setup.NewProcess();
            WebApiTests.StartApp(AppConfig.FlowType.Ticket);
            TicketTitleUp();
            Assert.True(EngineLoop.RunUntil(() => TitleUi.Instance.startLoginButton.activeInHierarchy, 10), Diag());
            UiAccountTests.Click(TitleUi.Instance.startLoginButton.transform);
            Assert.True(EngineLoop.RunUntil(() => WebApiTests.Login?.characterUuid == character, 20), Diag());
            var call = WebApiServer.Received.Single(r => r.Api == "login_account_token");
            Assert.Equal(character, call["character_uuid"]);
        }

        [Fact]
        public void AGuestLinksAMailFromTheMainMenuAndAfterItsValidationLogsInWithItAsTheSameCharacter()
        {
            GuestInTheMenu();
            var account = WebApiServer.Accounts.Single(a => a.characterUuid == WebApiTests.Login.characterUuid);
            // The main menu's ticket link (a guest: the mail link first) opens the link's entry popup; its mail check's OK logs in, refused
            // until the address is validated (the notice's OK logs in again).
            UiAccountTests.Click(MainMenu.Instance.GameMenu.transform.Find("MenuList/LinkTicketCode"));
            UiAccountTests.Click(Showing<Common2ButtonPopup>().transform.Find("Button1"));
            string mail = NewMail();
            UiAccountTests.Click(SignUp<PopupLinkAccountEntryMailCheck>(mail, "secret1").transform.Find("Ok"));
            var notice = Showing<Common3ButtonPopup>();
            Assert.Equal("PopupCommon_3Button2", notice.keyName);
            Assert.Equal((mail, false), (account.mail, account.mailValidated));
            new System.Net.Http.HttpClient().GetStringAsync(WebApiServer.BaseUrl + "account/validate?account_name=" + mail).Wait();
            UiAccountTests.Click(notice.transform.Find("Button1"));
            UiAccountTests.Click(Showing<PopupCommonOk>().transform.Find("Ok"));
            Assert.Equal(account.characterUuid, WebApiTests.Login.characterUuid);
            Assert.Equal(2, WebApiServer.Received.Count(r => r.Api == "login_pc" && r["account_name"] == mail));
            Assert.True(account.mailValidated);
            // Linked: the menu's ticket link no longer asks for a mail, it asks the ticket code.
            Assert.True(EngineLoop.RunUntil(() => Popup == null, 5), Diag());
            UiAccountTests.Click(MainMenu.Instance.GameMenu.transform.Find("MenuList/LinkTicketCode"));
            Showing<PopupInputTicketCode>();
        }

        [Fact]
        public void DeleteOnTheOptionsProductPageRemovesTheAccountAndTheSavedLogin()
        {
            var product = OptionsProductPage();
            var account = WebApiServer.Accounts.Single(a => a.characterUuid == WebApiTests.Login.characterUuid);
            UiAccountTests.Click(product.Find("prd_Delete"));
            var delete = Showing<PopupDeleteAccount>();
            Type(delete, "Pass1", account.devicePassword);
            Type(delete, "Pass2", account.devicePassword);
            EngineLoop.RunFrames(1);
            UiAccountTests.Click(delete.transform.Find("Delete"));
            UiAccountTests.Click(Showing<Common2ButtonPopup>().transform.Find("Button1"));
            // Deleted: its OK goes back to the title; the account is gone and the device keeps no saved login.
            UiAccountTests.Click(Showing<PopupCommonOk>().transform.Find("Ok"));
            TicketTitleUp();
            Assert.DoesNotContain(account, WebApiServer.Accounts);
            Assert.Equal("", Delta.SaveData.SaveDataManager.GetString_Environment("AccountToken", ""));
        }

        [Fact]
        public void TheNoticeAndTheOptionsTermsOpenTheWebPageWhoseButtonsGoBackAndForthAndClose()
        {
            var product = OptionsProductPage();
            UiAccountTests.Click(product.Find("prd_TermsOfService"));
            CloseTheWebPage(ProductURL.Instance.TermsOfService);

            UiAccountTests.Click(MainMenu.Instance.Top.transform.Find("Notice"));
            Assert.True(EngineLoop.RunUntil(() => WebviewControl.Instance.IndicateAreaObj != null, 5), Diag());
            var page = WebviewControl.Instance.IndicateAreaObj.transform;
            var browser = page.GetComponentInChildren<Browser>();
            browser.Url = "https://news.example/1";   // a link of the notice page followed
            UiAccountTests.Click(page.Find("Head/Title/ButtonArea/Left"));
            Assert.Equal(WebviewControl.Instance.NoticeURL, browser.Url);
            UiAccountTests.Click(page.Find("Head/Title/ButtonArea/Right"));
            Assert.Equal("https://news.example/1", browser.Url);
            UiAccountTests.Click(page.Find("Head/Title/ButtonArea/Left"));
            CloseTheWebPage(WebviewControl.Instance.NoticeURL);
        }

        [Fact]
        public void TheHudsTutorialButtonListsTheTabsPagesWhoseRowOpensTheTutorialOnItsPage()
        {
            WebApiTests.LogIn();
            UiListTests.Click(Showing<PopupTutrial>().transform.Find("Close"));   // the first room's own tutorial
            // The top bar's Tutorial opens the options on the tutorial tab: its rows shown, the second tab's hidden.
            UiAccountTests.Click(MainMenu.Instance.Top.transform.Find("Tutorial"));
            var content = UnityEngine.Object.FindObjectOfType<MenuOption>().transform.Find("OptionMenu/Content");
            string[] Rows() => content.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
            Assert.True(EngineLoop.RunUntil(() => Rows().Length == 13, 5), string.Join(",", Rows()));
            Assert.All(Rows(), r => Assert.StartsWith("tut_1_", r));
            EngineLoop.RunFrames(2);
            UiAccountTests.Click(content.parent.Find("Tabs/Tutorial2"));
            Assert.Equal(new[] { "tut_2_1page", "tut_2_2page", "tut_2_3page", "tut_2_4page" }, Rows());

            // A row opens the tutorial on its page; Next and Previous turn it, Close closes it.
            UiListTests.Click(content.Find("tut_2_2page"));
            var tutorial = Showing<PopupTutrial>();
            string Page() => tutorial.transform.Find("Images").Cast<Transform>().Single(i => i.gameObject.activeSelf).name;
            Assert.Equal("2_2page_image", Page());
            UiListTests.Click(tutorial.transform.Find("Next"));
            Assert.Equal("2_3page_image", Page());
            UiListTests.Click(tutorial.transform.Find("Previous"));
            UiListTests.Click(tutorial.transform.Find("Previous"));
            Assert.Equal("2_1page_image", Page());
            UiListTests.Click(tutorial.transform.Find("Close"));
            Assert.True(EngineLoop.RunUntil(() => tutorial == null, 5), Diag());
        }

        [Fact]
        public void OnANewerVersionTheUpdatesOkDownloadsTheAppWithItsProgressWritesItAndHandsItToTheProcessStart()
        {
            string cache = Application.temporaryCachePath, fresh = Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid().ToString("N")), started = null;
            Application.temporaryCachePath = fresh;
            Application.LogCallback onLog = (m, st, t) => { if (t == LogType.Exception && m.Contains("start process")) started = m; };
            Application.logMessageReceived += onLog;
            (WebApiServer.AppVersion, WebApiServer.AppStoreUrl) = ("9.9.9", WebApiServer.BaseUrl + "store/Delta_9.9.9.exe");
            var texts = Singleton<ApplicationLanguage>.Instance;
            try
            {
                // A ticket-flow build's title finds the server's version newer and urges the update; its OK downloads the app,
                // not yet in the store: the download's error, whose OK asks again.
                WebApiTests.StartApp(AppConfig.FlowType.Ticket);
                TicketTitleUp();
                var update = Showing<PopupCommonOk>();
                Assert.Equal(texts.Localiz.GetUIText("text_ui_custom_titlescene_1_3"), Text(update, "Body"));
                UiAccountTests.Click(update.transform.Find("Ok"));
                Assert.True(EngineLoop.RunUntil(() => Popup is PopupCommonOk p && p != update && p.phase == PopupBase.Phase.View, 10), Diag());
                Assert.Equal(texts.Localiz.GetSystemText("text_system_error_download_app"), Text(Popup, "Body"));
                UiAccountTests.Click(Popup.transform.Find("Ok"));
                update = Showing<PopupCommonOk>();
                Assert.Equal(texts.Localiz.GetUIText("text_ui_custom_titlescene_1_3"), Text(update, "Body"));

                // In the store: OK downloads it, its progress shown to the end, writes it to the cache and hands it to the
                // process start (the installer is not run here: the file written is not executable).
                WebApiServer.StoreFiles["Delta_9.9.9.exe"] = System.Text.Encoding.ASCII.GetBytes("MZ setup");
                UiAccountTests.Click(update.transform.Find("Ok"));
                var bar = PopupManager.Instance.GetPage<PopupCommonProgress>("PopupCommon_Progress");
                var fill = bar.transform.Find("Bar").GetComponent<Image>();
                string path = Path.Combine(Application.temporaryCachePath, "setup.exe");
                Assert.True(EngineLoop.RunUntil(() => started != null, 10), Diag());
                Assert.Contains("'" + path + "'", started);
                Assert.Equal(("100%", 1f), (bar.percent.text, fill.fillAmount));
                Assert.Equal("MZ setup", File.ReadAllText(path));
            }
            finally
            {
                (WebApiServer.AppVersion, WebApiServer.AppStoreUrl) = (Application.version, null);
                WebApiServer.StoreFiles.Clear();
                Application.logMessageReceived -= onLog;
                Application.temporaryCachePath = cache;
                if (Directory.Exists(fresh)) Directory.Delete(fresh, true);
            }
        }

        [Fact]
        public void AnEventLinkWithAWebTokenLogsInTheTokensAccountAndEntersTheEventsRoom()
        {
            var me = new WebApiServer.Account { characterId = 9300, characterUuid = "usr_" + Guid.NewGuid(), accountToken = "tok", accessKey = 93, name = "me" };
            var stage = new WebApiServer.Room { roomId = 93, roomUuid = "room_" + Guid.NewGuid(), roomName = "Stage" };
            WebApiServer.Accounts.Add(me);
            WebApiServer.Rooms.Add(stage);
            // The event enters its room with its own avatar (no ticket asked).
            WebApiServer.Events.Add(new WebApiServer.EventLink { code = "EV-" + stage.roomId, roomUuid = stage.roomUuid, eventId = 93, avatarBinaryCode = WebApiServer.PlainAvatarCode });
            WebApiServer.WebTokens["wt-" + me.characterUuid] = (me, DateTime.UtcNow.AddHours(1));
            WorldServer.Start(0);
            try
            {
                // The link the ticket site opens (the system hands it to the app) while a ticket-flow build's title is up: the title logs in by itself.
                WebApiTests.StartApp(AppConfig.FlowType.Ticket);
                TicketTitleUp();
                ImaginationOverflow.UniversalDeepLinking.DeepLinkManager.Instance.ManuallyTriggerDeepLink(UniversalDeepLinkManager.URLScheme + "?ec=EV-93&token=wt-" + me.characterUuid);
                Assert.True(EngineLoop.RunUntil(() => WebApiTests.Login?.characterUuid == me.characterUuid, 20), Diag());
                Assert.Contains(WebApiServer.Received, r => r.Api == "direct_link/allow" && r["event_code"] == "EV-93");
                // The event's room is entered: its name on the top bar, the player joined in the world server.
                Assert.True(EngineLoop.RunUntil(() => WorldServer.Joined(stage.roomId).Contains((ulong)me.characterId), 30), Diag());
                Assert.Equal("Stage", MainMenu.Instance.Top.transform.Find("RoomName").GetComponent<Text>().text);
                Assert.Equal(WebApiServer.PlainAvatarCode, WebApiServer.LastAvatars[me.characterUuid].code);
            }
            finally
            {
                WebApiServer.Rooms.Remove(stage);
                WebApiServer.Events.Clear();
                UniversalDeepLinkManager.RemoveAllParameter();   // the link's parameters outlive the scenes
            }
        }
    }
}
