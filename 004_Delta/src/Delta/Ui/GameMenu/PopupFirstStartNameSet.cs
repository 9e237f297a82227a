/*
 * Shows a first-start popup for choosing the player name, pre-filled with a localized prefix
 * followed by the character id. Update runs every frame and activates a blocker over OK while the
 * typed name is empty, blank, or rejected by WordChecker. Decision checks the name again and sends
 * a profile/edit request with it, the current profile text (or a localized default) and the
 * comment. On an OK result it stores the name and saves ForceInputAccountName as false. The popup
 * closes right after the request starts, running the decision callback given to Initialize, while
 * CancelSetting closes it with the cancel callback.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace Delta.Ui.GameMenu
{
    public class PopupFirstStartNameSet : PopupBase
    {
        //! 入力プレイヤー名格納
        [Header("入力プレイヤー名格納用")]
        [SerializeField] private Text playerNameText = null;

        //! OKボタン操作不能オブジェクト格納
        [Header("OKボタン操作不能オブジェクト格納用")]
        [SerializeField] private GameObject notOkObj = null;

        //! プレイヤー名スクリプトから入力用
        [Header("プレイヤー名スクリプトから入力用")]
        [SerializeField]
        private InputField playerNameInputField = null;
        
        /// <summary>
        /// Filled in Start by LocalizeTextManager from the TEXT_UI_NAMECHANGEPOPUP enum names.
        /// </summary>
        [SerializeField]
        [Core.Utility.EnumNamedArray(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_NAMECHANGEPOPUP))]
        private Text[] localizeTexts;

        //! 決定に追加したい処理
        private System.Action addDecisionAction = null;

        //! 設定キャンセルに追加したい処理
        private System.Action addCancelSettingAction = null;

        private void Start()
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(base.transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NAMECHANGEPOPUP)));
        }
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="decisionaction">決定に追加したい処理</param>
        /// <param name="cancelsettingaction">設定キャンセルに追加したい処理</param>
        public void Initialize(System.Action decisionaction = null, System.Action cancelsettingaction = null)
        {
            // Either callback may be null; Decision and CancelSetting pass them straight to Close.
            // The input field is then pre-filled with the localized name prefix followed by
            // characterId.
            addDecisionAction = decisionaction;
            addCancelSettingAction = cancelsettingaction;

            //自分のアカウント名を初期値に設定
            playerNameInputField.text =
                ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_namechangepopup_witeframe_namechange_text") +
                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId.ToString();

        }

        // Update is called once per frame
        private void Update()
        {
            // Reads the displayed Text rather than the InputField and activates notOkObj, which
            // blocks OK, while the name is empty or fails CheckNGWords.
            if (this.playerNameText != null && this.notOkObj != null)
            {
                if (string.IsNullOrEmpty(playerNameText.text) || !CheckNGWords(playerNameText.text, true))
                {
                    this.notOkObj.SetActive(true);
                }
                else
                {
                    this.notOkObj.SetActive(false);
                }
            }
        }

        //! 禁止ワード確認（スペース確認付）
        private bool CheckNGWords(string text, bool spacecheck = false)
        {
            //戻り値
            bool returnvalue = false;
            //スペース確認
            string spacecheckres = text ?? "";
            //スペース確認が入っていればやり直し
            if (spacecheck)
            {
                // Half-width and full-width spaces, tabs and line breaks are removed only to
                // detect an all-blank name; WordChecker still checks the unmodified text. For
                // example, a name made of a space and a full-width space becomes "" and fails.
                spacecheckres = spacecheckres.Replace(" ", "");
                spacecheckres = spacecheckres.Replace("　", "");
                spacecheckres = spacecheckres.Replace("\t", "");
                spacecheckres = spacecheckres.Replace("\r", "");
                spacecheckres = spacecheckres.Replace("\n", "");
                spacecheckres = spacecheckres.Replace("\r\n", "");
            }
            //禁止ワード確認
            if (!WordChecker.Verify(text) || spacecheckres == "")
            {
                // The result is true only when WordChecker accepts the text and something remains
                // after the blanks are removed.
                returnvalue = false;
            }
            else
            {
                returnvalue = true;
            }

            return returnvalue;
        }

        /// <summary>
        /// 決定
        /// </summary>
        public void Decision()
        {
            var val = "";
            // The check is repeated here because Decision does not rely on notOkObj; a rejected
            // name returns without sending anything or closing the popup.
            if (this.playerNameText != null && CheckNGWords(playerNameText.text, true))
            {
                val = this.playerNameText.text;
            }
            else
            {
                // 禁止ワードが利用されたので処理終了
                return;
            }

            // ■プロフィール文を取得する処理を追加
            // ▼IOSで詰まったので、ifで確認
            var accountProfile = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountProfile ?? "";
            // The null-conditional chain yields "" when the manager or the profile data is
            // missing, and an empty profile is replaced with the localized default comment.
            if (System.String.IsNullOrEmpty(accountProfile))
            {
                accountProfile = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_text_default_comment");
            }
            // ■アバターコメントを取得する処理を追加
            var accountComment= SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountComment ?? "";
            if (System.String.IsNullOrEmpty(accountComment))
            {
                accountComment = "";
            }

            // The comment is sent as it stands, or as "" when none is cached.
            BaseRequestData data = ProfileEditContainer.GetRequestData(val, accountProfile, accountComment);

            // プロフィール変更
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("profile/edit", WebRequestManager.ReceiveType.Json, data,
                () =>
                {
                    // The response is parsed from WebRequestManager.JsonText. Only a result of
                    // "OK" updates the cached account name and saves the environment with
                    // ForceInputAccountName set to false.
                    var res = ProfileEditContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (res.__bas.result == "OK")
                    {
                        // 変更ができたので、アカウント名を更新する
                        SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountName = val;
                        // アカウント名入力の強制をオフにする
                        SaveDataManager.SetBool_Environment("ForceInputAccountName", false);
                        SaveDataManager.Save_Environment();
                    }
                },
                (int errCode, ErrorContainer container) =>
                {
                    // For -15001 an error popup is shown: its continue action closes it and calls
                    // FailedNextRequest, and its title action clears all queued requests. Other
                    // codes go to the default failure handling.
                    if (errCode == -15001) // -15001 エラー:指定アカウントが存在しない
                    {
                        var errorPopup = (ErrorPopup) PopupManager.Instance.OpenPopup("ErrorPopup");
                        errorPopup.ContinueButtonSetting((UiColliderBase result) =>
                        {
                            errorPopup.Close();
                            SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                        },
                        (UiColliderBase title) => 
                        {
                            SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                        });
                    }
                    else
                    {
                        // デフォルト処理
                        WebRequestManager.DefaultFailureHandling(errCode, container);
                    } 
                });
            // The popup closes right after the request is queued, so the decision callback runs
            // without waiting for the server reply.
            this.Close(this.addDecisionAction);
        }

        /// <summary>
        /// 設定キャンセル
        /// </summary>
        public void CancelSetting()
        {
            this.Close(this.addCancelSettingAction);
        }

    }
}
