/*
 * Shows the comment-editing popup. The base fills and filters the input field, then the two-button
 * popup gets a title, a limit caption, and OK and cancel handlers. The OK handler checks for a
 * blank value first and then runs the word filter. On the first failure it opens one error popup
 * and stops; only when both checks pass does it call ProfileNameApi.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class PopupProfileCommentEdit : PopupProfileEdit
    {
        //文字制限テキスト
        [SerializeField] private Text limit;

        public void Initialize(string name, string profile, string comment)
        {
            InitInputField(profile);
            limit.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_text_comment_character_limit");
            Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_title_comment"), profile,
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                {
                    // The checks read mBody.text, and each failure opens its own OK popup and
                    // returns before any request is made.
                    if (string.IsNullOrEmpty(mBody.text))
                    {
                        var ok_popup = (PopupCommonOk)PopupManager.Instance
                            .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                        ok_popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_ui_profile_error_comment_blank_title"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_error_comment_blank"));
                        return;
                    }
                    else if (!WordChecker.Verify(mBody.text))
                    {
                        var ok_popup = (PopupCommonOk)PopupManager.Instance
                            .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                        ok_popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_error_input_ngword_title"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_error_input_ngword"));
                        return;
                    }
                    // The name and comment passed to Initialize are sent back unchanged, and the
                    // edited input text goes in the second position.
                    Singleton<ProfilePageDataManager>.Instance.ProfileNameApi(name, input.text, comment);
                }),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")), 1000);
        }
    }
}
