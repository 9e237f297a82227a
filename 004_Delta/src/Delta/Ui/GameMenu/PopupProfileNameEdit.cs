/*
 * Shows the rename popup using the same flow as the comment editor. The base fills and filters the
 * input, and a limit caption and title are set. The OK handler checks for a blank value and then
 * for filtered words, and on the first failure it opens an error popup and returns.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class PopupProfileNameEdit : PopupProfileEdit
    {
        //文字制限テキスト
        [SerializeField] private Text limit;

        public void Initialize(string name)
        {
            InitInputField(name);
            limit.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_text_rename_character_limit");
            Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_title_rename"), name,
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                {
                    // A blank value is rejected before the word filter runs, so an empty string
                    // never reaches WordChecker.Verify.
                    if (string.IsNullOrEmpty(mBody.text))
                    {
                        var ok_popup = (PopupCommonOk)PopupManager.Instance
                            .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                        ok_popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_ui_profile_error_rename_blank_title"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_error_rename_blank"));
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
                    // Only the name changes: the edited input text goes first, and profile and
                    // comment are read back from MyData.Character so the request carries their
                    // current values.
                    Singleton<ProfilePageDataManager>.Instance.ProfileNameApi(input.text, Singleton<ProfilePageDataManager>.Instance.MyData.Character.profile, Singleton<ProfilePageDataManager>.Instance.MyData.Character.comment);
                }),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")), 1000);
        }
    }
}
