/*
 * Builds localized title and body text for confirm, result and error popups that name a user, and
 * opens them as one-button or two-button common popups through PopupManager. GetText is shared by
 * both openers: it resolves the user name first, then picks a title key and a message format key
 * from the private constants according to the CheckType.
 */
using System;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class PopupAuthority
    {
        /// <summary>
        /// Turns a CheckType and a user name into the popup text; both openers get their strings
        /// from here.
        /// </summary>
        public static TextInfo GetText(CheckType type, string userName)
        {
            TextInfo retInfo = new TextInfo();

            // A null or empty name falls back to the localized USER_NAME text. That value is the
            // final body for None, and the format argument for every other case.
            retInfo.body = string.IsNullOrEmpty(userName) ? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(USER_NAME) : userName;

            // Each listed case sets a title and replaces body with its localized message,
            // formatted with the name as the only argument. For None or any unlisted value, title
            // stays null and body is the bare name.
            switch (type)
            {
                case CheckType.AddCheck:
                    retInfo.title = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(CHECK_TITLE);
                    retInfo.body = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(CHECK_ADD_MSG), retInfo.body);
                    break;
                case CheckType.DeleteCheck:
                    retInfo.title = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(CHECK_TITLE);
                    retInfo.body = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(CHECK_DELETE_MSG), retInfo.body);
                    break;
                case CheckType.AddResult:
                    retInfo.title = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(RESULT_TITLE);
                    retInfo.body = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(RESULT_ADD_MSG), retInfo.body);
                    break;
                case CheckType.DeleteResult:
                    retInfo.title = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(RESULT_TITLE);
                    retInfo.body = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(RESULT_DELETE_MSG), retInfo.body);
                    break;
                case CheckType.Error:
                    retInfo.title = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(ERROR_TITLE);
                    retInfo.body = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(ERROR_MSG), retInfo.body);
                    break;
            }

            return retInfo;
        }

        /// <summary>
        /// Opens the one-button common popup with the text from GetText. If OpenPopup returns null,
        /// Initialize is skipped and null is returned, so callers must check the result.
        /// </summary>
        public static PopupCommonOk OpenCommonOK(CheckType type, string userName = null, Action onOkSelect = null)
        {
            var text = GetText(type, userName);

            var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
            popup?.Initialize(text.title, text.body);

            return popup;
        }

        /// <summary>
        /// 2ボタンの汎用ポップアップ
        /// </summary>
        /// <param name="type">ポップアップの種類</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="onOkSelect">OKが押された時に呼ばれるコールバック</param>
        /// <returns>汎用ポップアップのインスタンス</returns>
        public static Common2ButtonPopup OpenCommonTwoButton(CheckType type, string userName = null, Action onOkSelect = null)
        {
            // Uses the same text lookup as the one-button popup; only the prefab and the buttons
            // differ.
            var text = GetText(type, userName);

            var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
            // The first button shows the localized OK label, runs onOkSelect and plays the OK
            // sound. The second shows Cancel, has no callback and plays the cancel sound.
            popup?.Initialize(text.title, text.body,
                new Common2ButtonPopup.Param(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                    onOkSelect, true, "se_common_ok"),
                new Common2ButtonPopup.Param(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                    null, true, "se_common_cancel"),
                1000);

            return popup;
        }

        /// <summary>
        /// Selects the title and message pair in GetText; None matches no case, so it yields no
        /// title.
        /// </summary>
        public enum CheckType
        {
            None = 0,
            AddCheck = 1,
            DeleteCheck = 2,
            AddResult = 3,
            DeleteResult = 4,
            Error = 5,
        }

        /// <summary>The authority icons of a profile, by their index.</summary>
        public enum Authority
        {
            HOST,
            STAFF,
        }

        /// <summary>
        /// The pair returned by GetText; title is null when no case matched.
        /// </summary>
        public struct TextInfo
        {
            public string title;
            public string body;
        }

        #region テキスト
        /// <summary>
        /// Localization keys read through GetUIText. The message keys are format strings that take
        /// the user name as their argument.
        /// </summary>
        private const string CHECK_TITLE = "text_ui_custom_popupauthority_1_1";
        private const string CHECK_ADD_MSG = "text_ui_custom_popupauthority_2_1";
        private const string CHECK_DELETE_MSG = "text_ui_custom_popupauthority_3_1";

        private const string RESULT_TITLE = "text_ui_custom_popupauthority_4_1";
        private const string RESULT_ADD_MSG = "text_ui_custom_popupauthority_5_1";
        private const string RESULT_DELETE_MSG = "text_ui_custom_popupauthority_6_1";

        private const string ERROR_TITLE = "text_ui_custom_popupauthority_7_1";
        private const string ERROR_MSG = "text_ui_custom_popupauthority_8_1";

        private const string USER_NAME = "text_ui_custom_popupauthority_9_1";
        #endregion
    }
}
