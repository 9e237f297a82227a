using System;
using System.Linq;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>Profiles of 004 (the user's own, other players') and the social actions they open, from the main scene against the web API and world server stand-ins.</summary>
    [Collection("engine")]
    public class ProfileTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();

        public ProfileTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
            lock (log) log.Clear();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            run.Dispose();
        }

        static readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
        static ProfileTests() { Application.logMessageReceived += (m, st, t) => { if (t == LogType.Exception) lock (log) log.Add(m + "\n" + st); }; }
        static string Errors { get { lock (log) return string.Join("\n", log.Distinct().Take(5)); } }

        [Fact]
        public void TheGameMenusProfilePageShowsTheUsersOwnProfile()
        {
            NetWebTests.LogIn();
            Assert.True(EngineLoop.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.IsInitialized, 20));
            var me = WebApiServer.Accounts.Last();
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var page = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            // It shows the account's name and uuid from profile/detail, with the user's own edit buttons and no close button.
            Assert.True(EngineLoop.RunUntil(() => page.transform.Find("BackGround/Uuid").GetComponent<Text>().text == me.characterUuid, 5), Errors);
            Assert.Equal(me.name, page.transform.Find("BackGround/Name").GetComponent<Text>().text);
            Assert.Equal((true, false), (page.transform.Find("BackGround/Mine/Edit").gameObject.activeInHierarchy, page.transform.Find("BackGround/Buttons/Bar/Close").gameObject.activeSelf));
            EngineLoop.RunFrames(10);
            Assert.True(Errors == "", Errors);
        }
    }
}
