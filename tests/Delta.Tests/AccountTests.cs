using System;
using System.Linq;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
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
    }
}
