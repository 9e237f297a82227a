/*
 * A popup that sends one of three kinds of report to the server from text the player typed or from
 * a chat message. Initialize stores the report target, saves the current movement-control flag
 * before switching movement off, and sets up the panels for the report type. Decision validates
 * the comment and opens a two-button confirmation. Its OK action builds a request with
 * KickReportSendContainer and posts it to "/kick_report/send". On an "OK" result it removes the
 * chat node or blocks and mutes the reported character, then shows a completion popup whose
 * callback restores the saved flag. Cancel closes the popup and restores the same flag, so
 * Initialize must run before Decision or Cancel.
 */
namespace Delta.Ui.GameMenu
{
    using Common;
    using Core.Language;
    using Core.Utility;
    using Device;
    using Network;
    using Network.Container;
    using Network.WebRequest;
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /*
     * @brief 報告機能画面のクラス
     */
    public class ReportTextEdit : PopupBase
    {
        /// <summary>
        /// Heading and description labels; only the Support path replaces their text, and it also
        /// turns the description red.
        /// </summary>
        [SerializeField]
        UnityEngine.UI.Text title;

        [SerializeField]
        UnityEngine.UI.Text desc;

        /// <summary>
        /// Initialize shows this panel for User and Support and hides it for Chat.
        /// </summary>
        [SerializeField]
        GameObject scrollView1; // 通報文記入欄

        /// <summary>
        /// Shown only for Chat, where it displays the formatted message being reported.
        /// </summary>
        [SerializeField]
        GameObject scrollView2; // 問題発生メッセージ表示欄

        /// <summary>
        /// Its text becomes the sent comment for User and Support, and ValidateInput filters every
        /// character typed into it.
        /// </summary>
        [SerializeField]
        InputField text1; // 通報文記入欄

        /// <summary>
        /// For Chat, the formatted user name and body are written here, and this same formatted
        /// text is sent as the comment.
        /// </summary>
        [SerializeField]
        Text text2; // 問題発生メッセージ表示欄

        [SerializeField]
        Button decisionButton;

        /// <summary>
        /// Indexed by the names of the TEXT_UI_REPORT enum; Initialize passes these labels together
        /// with those names to SetUITexts so each label gets its localized text.
        /// </summary>
        [SerializeField, Delta.Core.Utility.EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_REPORT))]
        Text[] localizeTexts = null;

        /// <summary>
        /// None matches no branch in Initialize and skips both comment checks in Decision, so it
        /// goes straight to the generic confirmation and sends an empty comment.
        /// </summary>
        public enum ReportType
        {
            None,
            User, // ユーザー報告
            Chat, // チャット報告
            Support, // サポート報告
        }

        /// <summary>
        /// Decision rejects a comment whose length is greater than or equal to this value, so 400
        /// characters are accepted and 401 are refused. Support input is already capped at 400, so
        /// in practice the check only limits User reports.
        /// </summary>
        private const int MAX_REPORT_COMMENT = 401;  // コメント作成可能な最大の文字数

        /// <summary>
        /// Set by Initialize and read by Decision and by the request callbacks to choose
        /// validation, messages, the comment source and the follow-up action after a successful
        /// send.
        /// </summary>
        ReportType reportType_;
        /// <summary>
        /// Sent as the reported character for User and Chat and sent as an empty string for
        /// Support; after a successful User report it is also blocked and muted locally.
        /// </summary>
        string character_uuid_ = "";
        /// <summary>
        /// Passed unchanged into the request as the message id.
        /// </summary>
        string msg_uuid_ = "";
        /// <summary>
        /// Destroyed after a successful Chat report, then set to null so the same object is not
        /// destroyed a second time.
        /// </summary>
        Transform nodeParent_;

        /// <summary>
        /// Applied as the input field's characterLimit only for Support reports.
        /// </summary>
        int SupportTextLimit = 400;

        /// <summary>
        /// Movement-control state captured before this popup disabled movement; Cancel and the
        /// completion popup write it back.
        /// </summary>
        private bool enableControl_;

        /*
         * @brief init
         */
        public void Initialize(ReportType reportType, string character_uuid, string msg_uuid = "", Transform nodeParent = null, string userNameText = "", string bodyText = "")
        {
            // ロケライズ付け替え
            Delta.Core.Utility.Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_REPORT)));

            reportType_ = reportType;
            character_uuid_ = character_uuid;
            msg_uuid_ = msg_uuid;

            nodeParent_ = nodeParent;

            // The flag is read before it is set to false; reversing these two lines would always
            // save false and leave movement disabled afterwards.
            enableControl_ = MoveController.Instance.EnableControl;
            MoveController.Instance.EnableControl = false;

            //報告タイプごとにUI切り替え
            if (reportType_ == ReportType.User)
            {
                scrollView1?.SetActive(true);
                scrollView2?.SetActive(false);

                if (text1 != null)
                {
                    // Clears any text left over from an earlier use of the same input field.
                    text1.text = "";

                    //コールバック
                    text1.onValidateInput = ValidateInput;
                }
            }
            else if (reportType_ == ReportType.Chat)
            {
                scrollView1?.SetActive(false);
                scrollView2?.SetActive(true);

                //メッセージ装飾
                if (text2 != null)
                {
                    string text = "";
                    // Each localized string is used as a format pattern with {0}. The user-name
                    // line and the body line are concatenated into one string.
                    text += string.Format(Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_3_1"), userNameText);
                    text += string.Format(Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_3_2"), bodyText);

                    text2.text = text;
                }
            }
            else if (reportType_ == ReportType.Support)
            {
                scrollView1?.SetActive(true);
                scrollView2?.SetActive(false);

                if (text1 != null)
                {
                    // The Support type reuses the User input panel but replaces the heading and
                    // description with its own localized texts.
                    title.text = Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_4_1");
                    desc.text = Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_4_2");
                    desc.color = Color.red;

                    text1.text = "";

                    text1.onValidateInput = ValidateInput;
                    // Caps typed input at 400 characters, one below MAX_REPORT_COMMENT, so Support
                    // text never triggers the length error in Decision.
                    text1.characterLimit = SupportTextLimit; // 入力文字数制限
                }
            }
        }

        /*
         * @brief 通報送信
         */
        public void Decision()
        {
            // チェック
            if (reportType_ == ReportType.User || reportType_ == ReportType.Support)
            {
                // 報告文を必須にする場合

                //空白のエラーメッセージを表示
                if (string.IsNullOrEmpty(text1.text))
                {

                    PopupCommonOk ok = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as PopupCommonOk;
                    ok?.Initialize(Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_1_1"), Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_1_2")); // 通報入力ポップアップ
                    return;
                }
                else if (text1 != null && text1.text.Length >= MAX_REPORT_COMMENT)
                {
                    // 文字数制限
                    PopupCommonOk ok = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as PopupCommonOk;
                    ok?.Initialize(Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_2_1"), Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_2_2")); // 通報入力ポップアップ
                    return;
                }
            }


            // 確認表示
            string textMessage;

            // Support has its own confirmation text, and User, Chat and None share the other one.
            if (reportType_ == ReportType.Support)
            {
                textMessage = Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_5_1");
            }
            else
            {
                textMessage = Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_6_1");
            }

            // The OK entry carries the whole send logic below, while the Cancel entry has no
            // action, so cancelling only dismisses the confirmation.
            var popup1 = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true) as Common2ButtonPopup;
            popup1?.Initialize(
                Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                textMessage,
                new Common2ButtonPopup.Param(
                    Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                    () =>
                    {
                        // 値
                        string userUuid,
                            msgUuidStr, roomUuidStr, charUuidStr, comment;
                        int deviceType, eventId;

                        // The null-conditional chain falls back to an empty reporter id if the
                        // manager, the user info, the login info or the character id is missing.
                        if (Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid == null)
                        {
                            userUuid = "";
                        }
                        else
                        {
                            userUuid = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                        }
                        // The device enum is sent to the server as its integer value.
                        deviceType = (int)Delta.Core.Utility.SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.Instance.RequestDevice;

                        // Stays 0 when no event ticket info is available.
                        eventId = 0;
                        Delta.Network.Container.EventTicketInfo eventInfo = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.eventTicketInfo;
                        if (eventInfo != null)
                        {
                            eventId = eventInfo.eventId;
                        }

                        msgUuidStr = msg_uuid_;
                        // The room id is read from the current room info at the moment OK is
                        // pressed, not at Initialize.
                        roomUuidStr = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid;
                        charUuidStr = character_uuid_;
                        comment = "";

                        // Support reports are not tied to a character, so the stored target id is
                        // replaced with an empty string.
                        if (reportType_ == ReportType.Support)
                        {
                            charUuidStr = "";
                        }

                        // User and Support send the typed text, Chat sends the formatted text from
                        // text2, and None keeps the empty default.
                        if (reportType_ == ReportType.User || reportType_ == ReportType.Support)
                        {
                            if (text1 != null)
                            {
                                comment = text1.text;
                            }
                        }
                        else if (reportType_ == ReportType.Chat)
                        {
                            if (text2 != null)
                            {
                                comment = text2.text;
                            }
                        }

                        // コンテナ取得
                        var reqContainer = KickReportSendContainer.GetRequestData(userUuid, deviceType, eventId, msgUuidStr, roomUuidStr, charUuidStr, comment);

                        // 送信
                        SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                            "/kick_report/send",
                            WebRequestManager.ReceiveType.Json,
                            reqContainer,
                            () =>
                            {
                                // 返却値の解析
                                BaseResponse responseInfo = KickReportSendContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                // Only the literal result "OK" counts as success; any other value
                                // shows an error popup built from the response's error message and
                                // code.
                                if (responseInfo.__bas.result == "OK")
                                {
                                    // Chosen below as the completion text for Support or as the
                                    // shared text for the other types.
                                    string sendCompletelyMessage; // 送信完了テキスト用
                                    // チャット通報なら
                                    if (reportType_ == ReportType.Chat)
                                    {
                                        // チャットの吹き出し消去
                                        if (nodeParent_ != null)
                                        {
                                            // Removes the reported chat bubble from the scene so
                                            // the message disappears after a successful Chat
                                            // report.
                                            Destroy(nodeParent_.gameObject);
                                            nodeParent_ = null;
                                        }
                                    }
                                    else if (reportType_ == ReportType.User)
                                    {
                                        // ユーザー通報なら、プレイヤーを非表示にする
                                        Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.ReportManager>.Instance.AddBlockUser(character_uuid_);
                                        // Together with the block entry added just before, this
                                        // mutes the reported character locally for this client
                                        // only.
                                        Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.LocalMute(character_uuid_, true);
                                    }

                                    // 送信完了テキスト用の文言
                                    if (reportType_ == ReportType.Support)
                                    {
                                        // Support gets its own completion text; User, Chat and
                                        // None share the one in the else branch.
                                        sendCompletelyMessage = Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_7_1");
                                    }
                                    else
                                    {
                                        sendCompletelyMessage = Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_reporttextedit_8_1");
                                    }

                                    // ポップアップ表示
                                    popup1.Close(() =>
                                    {
                                        // Opened from popup1's close callback, so the completion
                                        // popup appears only after the confirmation has closed.
                                        PopupCommonOk ok = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as PopupCommonOk;
                                        if (ok == null)
                                        {
                                            return;
                                        }
                                        ok.Initialize(
                                            Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                            sendCompletelyMessage,
                                            null,
                                            () =>
                                            {
                                                // This callback writes the saved flag back,
                                                // restoring movement after a successful send.
                                                MoveController.Instance.EnableControl = enableControl_;
                                            }
                                            );
                                    });
                                }
                                else
                                {
                                    // エラー表示
                                    ErrorPopup.CreateTypeAPI(responseInfo.__err.errMsg, responseInfo.__err.errCode);
                                }
                            },
                            null
                            );
                    }
                    ,
                    true,
                    _se: "se_common_ok"
                ),
                new Common2ButtonPopup.Param(
                    Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                    null,
                    true,
                    _se: "se_common_cancel"
                ),
                1000
            );
        }

        /// <summary>
        /// Returning '\0' makes the input field drop the character, so characters that WordChecker
        /// reports as not displayable never enter the comment.
        /// </summary>
        private char ValidateInput(string text, int index, char addedChar)
        {
            // 入力された文字が、使用不可の文字の場合は入力を受け付けない
            if (!WordChecker.IsDisplayable(addedChar))
            {
                return '\0';
            }
            return addedChar;
        }

        /*
         * @brief キャンセル
         */
        public void Cancel()
        {
            // Restores the movement flag captured in Initialize after the popup is closed.
            this.Close();
            MoveController.Instance.EnableControl = enableControl_;
        }
    }
}
