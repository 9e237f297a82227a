/*
 * Builds and shows a modal error popup through PopupManager, with either a one-message layout
 * (bg1) or a two-message layout with a URL button (bg2). Before opening, each Create overload ends
 * loading, sets the web request manager's error stop flag, closes the front click blocker and adds
 * an "ErrorPopupCreate" key to the move controller's control stacker. For devices ranked below VR,
 * or when 3D UI is on, it also adds the key to the bridge gimmick stacker and turns off menu open
 * and close. Create copies the chosen layout's serialized widgets into shared fields, which Show
 * and the button setting methods then use, so callers set buttons only after Create returns. A
 * static counter tracks open popups: each Create adds one and the after-close animation callback
 * takes one away.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Login;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Delta.Network.WebRequest;
using Delta.Ui.Common.Loading;

namespace Delta.Ui.Common
{
    public class ErrorPopup : PopupBase
    {
        /// <summary>
        /// Localization key for the API error title; the CreateTypeAPI overloads pass errCode as
        /// its format argument.
        /// </summary>
        public const string ERROR_TITLE_API_LABEL = "text_system_error_common_title_api";

        /// <summary>
        /// Hides a base member of the same name and holds the button array of whichever layout
        /// Create picked; the setting methods write slot 0 and slot 1.
        /// </summary>
        new private UiColliderErrorPopup[] buttons;
        /// <summary>
        /// These five fields start null and are filled by Create from the bg1_ or bg2_ set. The bg1
        /// layout fills only the title, first body and spacer.
        /// </summary>
        private Text titleText = null;
        private Text bodyText1 = null;
        private Text bodyText2 = null;
        private Text urlButtonText = null;
        private GameObject spaceWithoutButtons = null;

        [SerializeField] GameObject bg1 = null;
        [SerializeField] GameObject bg2 = null;

        [SerializeField] UiColliderErrorPopup[] bg1_buttons = null;
        [SerializeField] UiColliderErrorPopup[] bg2_buttons = null;

        [SerializeField] GameObject bg1_spaceWithoutButtons = null;
        [SerializeField] GameObject bg2_spaceWithoutButtons = null;

        [SerializeField] Text bg1_titleText = null;
        [SerializeField] Text bg1_bodyText = null;
        [SerializeField] Text bg2_titleText = null;
        [SerializeField] Text bg2_bodyText1 = null;
        [SerializeField] Text bg2_bodyText2 = null;
        [SerializeField] Text bg2_urlButtonText = null;

        /// <summary>
        /// Target of the URL button; only the five-string Create sets it, so a bg1 popup keeps it
        /// null.
        /// </summary>
        string openURL;

        /// <summary>
        /// Shared by all instances: popups opened by Create and not yet through their close
        /// animation.
        /// </summary>
        private static int errorPopupCounter_ = 0;

        public static bool Error_Popup_Flag = false;

        // ポップアップイベント管理用を追加
        public static void Clear()
        {
            // Only zeroes the count; no open popup is closed.
            errorPopupCounter_ = 0;


        }

        public static bool IsShowErrorPopup()
        {
            return errorPopupCounter_ > 0;
        }

        /// <summary>
        /// Runs as AfterCloseAnimationCallback. The guard keeps the count at zero if Clear ran
        /// while popups were still open.
        /// </summary>
        private void AfterClose()
        {
            if (errorPopupCounter_ > 0)
            {
                errorPopupCounter_--;
            }
        }

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_ERRORPOPUP))]
        Text[] localizeTexts = null;

        /// <summary>
        /// One-message layout. The loading end and the error stop flag are applied even when it
        /// returns null for a missing PopupManager.
        /// </summary>
        public static ErrorPopup Create(string title, string message)
        {
            SingletonMonoBehaviour<Delta.Ui.Common.Loading.LoadManager>.Instance.LoadEnd();

            SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.isErrorLoadStop = true;

            if (PopupManager.Instance == null)
            {
                return null;
            }

            if (ClickBlocker.HasInstance)
            {
                ClickBlocker.Instance.Close(ClickBlocker.LayerId.Front);
            }

            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("ErrorPopupCreate");
            // Device values ordered below VR in the enum, or any device with 3D UI, also lock the
            // bridge gimmick and both menus.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                SingletonMonoBehaviour<MoveController>.Instance.EnableBridgeGimmickStacker.Add("ErrorPopupCreate");
                if (MenuSingleton<CommonMenu>.Instance)
                {
                    MenuSingleton<CommonMenu>.Instance.CanOpenAndCloseMenu = false;
                }
                if (PopupManager.Instance)
                {
                    PopupManager.Instance.CanOpenAndCloseMenu = false;
                }
            }

            ErrorPopup instance = (ErrorPopup)(PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/ErrorPopup", false, false));

            // Counted only after the popup exists, so an early null return never changes the
            // count.
            errorPopupCounter_++;

            // ローカライズセット
            Singleton<LocalizeTextManager>.Instance.SetUITexts(instance.transform, instance.localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_ERRORPOPUP)));

            // Shows bg1 and hides bg2. This matters if the prefab instance was last used with the
            // other layout.
            instance.bg1.SetActive(true);
            instance.bg2.SetActive(false);

            // bodyText2 and urlButtonText keep their old values here, and only the two-string
            // Show, which writes neither, follows.
            instance.buttons = instance.bg1_buttons;
            instance.spaceWithoutButtons = instance.bg1_spaceWithoutButtons;
            // The spacer stays hidden until NonButtonSetting shows it.
            if (instance.spaceWithoutButtons != null)
            {
                instance.spaceWithoutButtons.SetActive(false);
            }
            instance.titleText = instance.bg1_titleText;
            instance.bodyText1 = instance.bg1_bodyText;

            // Hooks the counter decrement to the end of the close animation.
            instance.AfterCloseAnimationCallback = instance.AfterClose;
            instance.Show(title, message);

            SingletonMonoBehaviour<WebRequestManager>.Instance.NowLoading = false;

            return instance;
        }

        /// <summary>
        /// Two-message layout. Its setup order matches the one-message Create, and it also stores
        /// url for the URL button.
        /// </summary>
        public static ErrorPopup Create(string title, string message1, string message2, string urlButtonText, string url)
        {
            SingletonMonoBehaviour<Delta.Ui.Common.Loading.LoadManager>.Instance.LoadEnd();

            SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.isErrorLoadStop = true;

            if (PopupManager.Instance == null)
            {
                return null;
            }

            if (ClickBlocker.HasInstance)
            {
                ClickBlocker.Instance.Close(ClickBlocker.LayerId.Front);
            }

            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("ErrorPopupCreate");
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                SingletonMonoBehaviour<MoveController>.Instance.EnableBridgeGimmickStacker.Add("ErrorPopupCreate");
                if (MenuSingleton<CommonMenu>.Instance)
                {
                    MenuSingleton<CommonMenu>.Instance.CanOpenAndCloseMenu = false;
                }
                if (PopupManager.Instance)
                {
                    PopupManager.Instance.CanOpenAndCloseMenu = false;
                }
            }

            ErrorPopup instance = (ErrorPopup)(PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/ErrorPopup", false, false));

            errorPopupCounter_++;

            // ローカライズセット
            Singleton<LocalizeTextManager>.Instance.SetUITexts(instance.transform, instance.localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_ERRORPOPUP)));

            instance.bg1.SetActive(false);
            // Hides bg1 and shows bg2 before the shared fields are pointed at the bg2 widgets.
            instance.bg2.SetActive(true);

            instance.openURL = url;

            instance.buttons = instance.bg2_buttons;
            instance.spaceWithoutButtons = instance.bg2_spaceWithoutButtons;
            if (instance.spaceWithoutButtons != null)
            {
                instance.spaceWithoutButtons.SetActive(false);
            }
            instance.titleText = instance.bg2_titleText;
            instance.bodyText1 = instance.bg2_bodyText1;
            instance.bodyText2 = instance.bg2_bodyText2;
            instance.urlButtonText = instance.bg2_urlButtonText;

            instance.AfterCloseAnimationCallback = instance.AfterClose;
            // Unlike the two-string Show, this overload does not call gameObject.SetActive.
            instance.Show(title, message1, message2, urlButtonText);

            SingletonMonoBehaviour<WebRequestManager>.Instance.NowLoading = false;

            return instance;
        }

        /// <summary>
        /// Both title and body are localized. For example, errCode 500 is formatted into the API
        /// title text, and msgArgs fill the errMsg text.
        /// </summary>
        public static ErrorPopup CreateTypeAPI(string errMsg, int errCode, params object[] msgArgs)
        {
            return ErrorPopup.Create
            (
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(ERROR_TITLE_API_LABEL, errCode),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(errMsg, msgArgs)
            );
        }

        /// <summary>
        /// The same msgArgs format both message keys. The URL button label and the url go through
        /// without localization.
        /// </summary>
        public static ErrorPopup CreateTypeAPI(string errMsg1, string errMsg2, string urlButtonText, string url, int errCode, params object[] msgArgs)
        {
            return ErrorPopup.Create
            (
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(ERROR_TITLE_API_LABEL, errCode),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(errMsg1, msgArgs),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(errMsg2, msgArgs),
                urlButtonText, url
            );
        }

        /// <summary>
        /// title is itself a localization key looked up without arguments. Because msgArgs comes
        /// after it, callers must give a title to pass any arguments.
        /// </summary>
        public static ErrorPopup CreateTypeLocaliz(string errMsg, string title = "ERROR", params object[] msgArgs)
        {
            return ErrorPopup.Create
            (
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(title),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(errMsg, msgArgs)
            );
        }

        /// <summary>
        /// Two-message form of CreateTypeLocaliz. The URL button label and the url go through
        /// without localization.
        /// </summary>
        public static ErrorPopup CreateTypeLocaliz(string errMsg1, string errMsg2, string urlButtonText, string url, string title = "ERROR", params object[] msgArgs)
        {
            return ErrorPopup.Create
            (
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(title),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(errMsg1, msgArgs),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(errMsg2, msgArgs),
                urlButtonText, url
            );
        }

        /// <summary>
        /// Activates the popup object first, then writes the texts through the fields Create
        /// assigned.
        /// </summary>
        private void Show(string title, string message)
        {
            gameObject.SetActive(true);

            titleText.text = title;
            bodyText1.text = message;
        }

        private void Show(string title, string message1, string message2, string urlButtonText)
        {
            titleText.text = title;
            bodyText1.text = message1;
            bodyText2.text = message2;
            this.urlButtonText.text = urlButtonText;
        }

        /// <summary>
        /// Slot 0 becomes Continue with continueFunc, which may be null. Returns without change
        /// when buttons is empty.
        /// </summary>
        public void ContinueButtonSetting(UiColliderBase.BtnActionDelegate continueFunc = null, UiColliderBase.BtnActionDelegate backToTitleFunc = null)
        {

            if (buttons.Length < 1)
            {
                return;
            }

            buttons[0].SetButtonState(UiColliderErrorPopup.State.Continue, continueFunc);

            // backToTitleFunc decides whether the second slot shows BackToTitle or is hidden;
            // when given, it becomes that slot's handler.
            if (backToTitleFunc != null)
            {
                buttons[1].SetButtonState(UiColliderErrorPopup.State.BackToTitle, backToTitleFunc);
            }
            else
            {
                buttons[1].SetButtonState(UiColliderErrorPopup.State.None, null);
            }

        }

        /// <summary>
        /// A single BackToTitle button in slot 0; slot 1 gets State.None.
        /// </summary>
        public void BackToTitleButtonSetting(UiColliderBase.BtnActionDelegate backToTitleFunc = null)
        {

            if (buttons.Length < 1)
            {
                return;
            }

            buttons[0].SetButtonState(UiColliderErrorPopup.State.BackToTitle, backToTitleFunc);
            buttons[1].SetButtonState(UiColliderErrorPopup.State.None, null);

        }

        /// <summary>
        /// Retry in slot 0, BackToTitle in slot 1; either handler may be null.
        /// </summary>
        public void RetryButtonSetting(UiColliderBase.BtnActionDelegate retryFunc = null, UiColliderBase.BtnActionDelegate backToTitleFunc = null)
        {

            if (buttons.Length < 1)
            {
                return;
            }

            buttons[0].SetButtonState(UiColliderErrorPopup.State.Retry, retryFunc);
            buttons[1].SetButtonState(UiColliderErrorPopup.State.BackToTitle, backToTitleFunc);

        }

        /// <summary>
        /// Cancel in slot 0, Retry in slot 1.
        /// </summary>
        public void CancelOrRetryButtonSetting(UiColliderBase.BtnActionDelegate cancelFunc = null, UiColliderBase.BtnActionDelegate retryFunc = null)
        {

            if (buttons.Length < 1)
            {
                return;
            }

            buttons[0].SetButtonState(UiColliderErrorPopup.State.Cancel, cancelFunc);
            buttons[1].SetButtonState(UiColliderErrorPopup.State.Retry, retryFunc);

        }

        /// <summary>
        /// Single BackToTicketMenu button; slot 1 gets State.None.
        /// </summary>
        public void BackToTicketMenuSetting(UiColliderBase.BtnActionDelegate backToTicketMenuFunc = null)
        {

            if (buttons.Length < 1)
            {
                return;
            }

            buttons[0].SetButtonState(UiColliderErrorPopup.State.BackToTicketMenu, backToTicketMenuFunc);
            buttons[1].SetButtonState(UiColliderErrorPopup.State.None, null);
        }

        /// <summary>
        /// Single EndApp button; slot 1 gets State.None.
        /// </summary>
        public void EndAppButtonSetting(UiColliderBase.BtnActionDelegate endAppFunc = null)
        {

            if (buttons.Length < 1)
            {
                return;
            }

            buttons[0].SetButtonState(UiColliderErrorPopup.State.EndApp, endAppFunc);
            buttons[1].SetButtonState(UiColliderErrorPopup.State.None, null);

        }

        /// <summary>
        /// Sets both slots to None, then shows the spacer that Create hid.
        /// </summary>
        public void NonButtonSetting()
        {

            if (buttons.Length < 1)
            {
                return;
            }

            buttons[0].SetButtonState(UiColliderErrorPopup.State.None, null);
            buttons[1].SetButtonState(UiColliderErrorPopup.State.None, null);
            if (spaceWithoutButtons != null)
            {
                spaceWithoutButtons.SetActive(true);
            }
        }

        /// <summary>
        /// Opens openURL with Application.OpenURL; null or empty, as on a bg1 popup, does nothing.
        /// </summary>
        public void OnClickUrlButton()
        {
            if (!string.IsNullOrEmpty(openURL))
            {
                Application.OpenURL(openURL);
            }
        }
    }
}
