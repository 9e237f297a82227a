using System;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// 004's screens, first half: popups, title, account and login popups, profile, options; driven through
    /// the screens' own controllers against the web API stand-in on 127.0.0.1.
    /// </summary>
    [Collection("engine")]
    public class UiaTests : IDisposable
    {
        public UiaTests()
        {
            EngineLoop.Reset();
            EngineLoop.TimeStep = 0.1f;
        }

        public void Dispose()
        {
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
        }

        /// <summary>A press as the event system gives it: pointer down, up, click on the object.</summary>
        static void Click(Component c)
        {
            var data = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(c.gameObject, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(c.gameObject, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(c.gameObject, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>What the app's start (AppStarter) sets up before any screen: texts, thumbnails, the popup manager from its prefab.</summary>
        static PopupManager Popups()
        {
            // The device rig's camera, which the loading screen's fade sits on.
            Delta.Device.DeviceTypeManager.Instance.Camera_ = new GameObject("Camera").AddComponent<Camera>();
            Singleton<ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.Japanese);
            Singleton<LocalizeTextManager>.Instance.Initialize();
            Delta.Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/PopUp/PopupManager") as GameObject);
            PopupManager.Instance.Initialize();
            return PopupManager.Instance;
        }

        [Fact]
        public void PopupsOpenCloseAndRunTheirButtons()
        {
            var popups = Popups();
            EngineLoop.RunFrames(2);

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
    }
}
