using System;
using System.Linq;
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
    /// <summary>Accounts, title, options and web pages (issue 26), from the title and main scene start/ builds.</summary>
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

        static string Diag() => NetWebTests.Diag();
        static PopupBase Popup => PopupManager.Instance.GetPopup();
        static string Text(Component c, string path) => c.transform.Find(path).GetComponent<Text>().text;

        static T Showing<T>() where T : PopupBase
        {
            Assert.True(EngineLoop.RunUntil(() => Popup is T p && p.phase == PopupBase.Phase.View, 10), Diag());
            return (T)Popup;
        }

        static void Type(Component popup, string path, string text) => popup.transform.Find(path).GetComponent<InputField>().text = text;

        /// <summary>A ticket-flow build's title on a new device: its OS warning's OK pressed, the terms agreed to.</summary>
        static void TicketTitle()
        {
            NetWebTests.StartApp(AppConfig.FlowType.Ticket);
            UiaTests.Click(Showing<Common3ButtonPopup>().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(Start.Program.TitleScreenUp, 20), Diag());
            Setup.AgreeToTheTerms();
        }

        /// <summary>The sign-up popup filled in and sent; the mail check popup it leads to.</summary>
        static T SignUp<T>(string mail, string password) where T : PopupBase
        {
            var entry = Showing<PopupEntryIW>();
            Type(entry, "Address", mail);
            Type(entry, "Password", password);
            Type(entry, "Confirmation", password);
            UiaTests.Click(entry.transform.Find("Entry"));
            return Showing<T>();
        }

        /// <summary>The web page open (its URL) closed by its Close button: the page goes.</summary>
        static void CloseTheWebPage(string url)
        {
            Assert.True(EngineLoop.RunUntil(() => WebviewControl.Instance.IndicateAreaObj != null, 5), Diag());
            Assert.Equal(url, WebviewControl.Instance.IndicateAreaObj.GetComponentInChildren<Browser>().Url);
            UiaTests.Click(WebviewControl.Instance.IndicateAreaObj.transform.Find("Head/Title/ButtonArea/Close"));
            Assert.Null(WebviewControl.Instance.IndicateAreaObj);
        }

        [Fact]
        public void TermsPopupShowsTheServedTermsAndItsPolicyButtonOpensTheTermsPage()
        {
            NetWebTests.StartApp();
            Assert.True(EngineLoop.RunUntil(() => Popup is PopupCheckTermsOfService p && Text(p, "Title") != "", 10), Diag());
            var terms = Popup;
            Assert.Contains(WebApiServer.Terms.Values, t => t.title == Text(terms, "Title") && t.body.Replace("¥n", "\n") == Text(terms, "Body"));

            UiaTests.Click(terms.transform.Find("Policy"));
            Assert.False(PopupManager.Instance.gameObject.activeSelf);
            CloseTheWebPage(ProductURL.Instance.TermsOfService);
            Assert.True(PopupManager.Instance.gameObject.activeSelf);
            Assert.Same(terms, Popup);
        }

        [Fact]
        public void SignUpCreatesAnAccountWithItsMailNotValidatedAndTheMailCheckResendsAndLeadsToTheLogin()
        {
            TicketTitle();
            UiaTests.Click(TitleUi.Instance.signinButton.transform);
            var check = SignUp<PopupEntryIWMailCheck>("mika@example.com", "secret1");
            var account = Assert.Single(WebApiServer.Accounts);
            Assert.Equal(("mika@example.com", "secret1", false), (account.mail, account.password, account.mailValidated));

            UiaTests.Click(check.transform.Find("Resend"));
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api == "account/create_link_retry" && r["mail"] == "mika@example.com"), 5), Diag());
            UiaTests.Click(check.transform.Find("Ok"));
            Showing<PopupLoginAccount>();
        }
    }
}
