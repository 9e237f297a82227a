/*
 * Drives linking a guest account to a mail-address login, backed by two web requests and three
 * private fields. Open clears the verified address and asks the server for the account's mail link
 * state. It stores the returned address and, depending on the status, opens the link-entry popup,
 * the verification dialog or an "already linked" notice. Login compares the entered address with
 * that stored address before sending the login_pc request. On success it saves the account token
 * and link credentials and turns auto login off. On failure ErrorLogin shows a popup matched to
 * the error code or falls back to the default handling.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using System;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アカウント連携管理.
    /// </summary>
    public class AccountLinkageManager : SingletonMonoBehaviour<AccountLinkageManager>
    {
        const string LIMITMOVE_TEXT = "accountLinkageManager";

        #region property

        /// <summary>
        /// メール認証済みのアドレス.
        /// </summary>
        public string authMailAddress { get { return this.authMailAddress_; } }

        #endregion

        /// <summary>
        /// Start.
        /// </summary>
        void Start()
        {
        }

        /// <summary>
        /// Update.
        /// </summary>
        void Update()
        {
        }

        #region public

        /// <summary>
        /// "ゲストログイン ⇒ ワールドログイン" を行なった場合にメールアドレスとパスワードを入力するメニューを開く.
        /// </summary>
        /// <param name="onClose">メニューが閉じた時のコールバック.</param>
		public void Open(Action onClose = null)
        {
            // Cleared first so an address from an earlier Open cannot match in Login while this
            // check is pending or after it fails.
            authMailAddress_ = "";
            // With easy login disabled no request is made and onClose is never invoked.
            if(AppConfig.EasyLoginEnabled)
            {
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("account/mail_link_check",
                WebRequestManager.ReceiveType.Json,
                AccountMailLinkCheckContainer.GetRequestData(),
                () =>
                {
                    var response = AccountMailLinkCheckContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    if (response.__bas.result == "OK")
                    {
                        authMailAddress_ = response.__dat.mail;
                        // Only mailStatus 0, 1 and 2 have a branch; for any other value the
                        // address is stored but nothing opens and onClose is left uncalled.
                        if (response.__dat.mailStatus == 0)
                        {
                            // For status 0, onClose becomes the entry popup's leave callback, so
                            // the caller is told only when that popup is left, not when this
                            // request ends.
                            PopupEntryIW dlg = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", true, false) as PopupEntryIW;
                            dlg.SetMode(PopupEntryIW.Mode.Link);
                            dlg.leaveActionCallback = onClose;
                        }
                        else if (response.__dat.mailStatus == 1)
                        {
                            ShowEmailVerificationIsNotCompleted();
                            onClose?.Invoke();
                        }
                        else if (response.__dat.mailStatus == 2)
                        {
                            string message = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_1_1");//すでに連携済みです。

                            // The stored address is added below the localized text after a blank
                            // line, so the user sees which address is already linked.
                            message += string.Format("\n\n{0}",authMailAddress_);
                            PopupCommonOk ok = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;
                            ok.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), message, null, null, true);

                            // onClose runs as soon as the notice is opened, without waiting for it
                            // to be dismissed.
                            onClose?.Invoke();
                        }
                    }
                    else
                    {
                        // On a non-OK result the server's message and code go to the API error
                        // popup, and onClose is not invoked.
                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                },
                (int errorCode, ErrorContainer errorContainer)=>
                {
                    // Transport failures release every click blocker before the failure is handed
                    // on, so the UI does not stay locked.
                    ClickBlocker.Instance.CloseAll();
                    MiviVikLinkHandler.FaildEntryMailSend(errorCode, errorContainer);
                });
            }
        }

        /// <summary>
        /// メールアドレスをセットする.
        /// </summary>
        /// <param name="mailAddress">メールアドレス</param>
        public void SetAuthMailAddress(string mailAddress)
        {
            // Replaces the address that Login compares the entered address against.
            authMailAddress_ = mailAddress;
        }

        /// <summary>
        /// ログインを行う.
        /// </summary>
        /// <param name="mailAddress">メールアドレス</param>
        /// <param name="password">パスワード</param>
        public void Login(string mailAddress, string password)
        {
            // The credentials are kept in fields so the parameterless Login, and the OK button of
            // the verification dialog, can retry with them later.
            mailAddress_ = mailAddress;
            password_ = password;
            Login();
        }

        /// <summary>
        /// ログインを行う.設定されているメールアドレスとパスワードを使用する。
        /// </summary>
        public void Login()
        {
            // メールアドレス、パスワードが無い場合は入力ポップアップを開く
            if (string.IsNullOrEmpty(mailAddress_) || string.IsNullOrEmpty(password_))
            {
                // Either value missing sends no request; the input popup is opened instead.
                PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup", false, false);
                return;
            }
            // The entered address must equal the one from the last mail link check. For example, a
            // stored "a@x" with an entered "b@x" shows the failure notice and sends no request.
            if (authMailAddress_ != mailAddress_)
            {
                string message = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_2_1");//ログインできませんでした。
                PopupCommonOk ok = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;
                ok.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), message,
                    () =>
                    {
                        // Both fields are cleared before the dialog opens, so it picks its text
                        // for missing credentials and its OK button reopens the input popup
                        // through Login.
                        mailAddress_ = "";
                        password_ = "";
                        ShowEmailVerificationIsNotCompleted();
                    }, null, true);
                return;
            }
            // Input is blocked for the whole request; each of the two callbacks closes every
            // blocker.
            ClickBlocker.Instance.Open(ClickBlocker.LayerId.Front);
            // The request combines the device's stored password and location with the entered mail
            // address and password.
            var userInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData();
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("login_pc",
                WebRequestManager.ReceiveType.Json,
                LoginPcContainer.GetRequestData(userInfo.password, userInfo.location, mailAddress_, password_),
                () =>
                {
                    ClickBlocker.Instance.CloseAll();
                    LoginPcData dat = LoginPcContainer.GetResponse().__dat;

                    // The returned token and the credentials used are written to the user info,
                    // and the link credentials are saved.
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accountToken = dat.accountToken;
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountName = mailAddress_;
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountPassword = password_;
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.Save();

                    //ログインの保存
                    AppConfig.AutoLoginEnabled = false;
                    // Auto login is switched off and saved together with the new token;
                    // Save_Environment writes both values.
                    SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);
                    SaveDataManager.SetString_Environment("AccountToken", dat.accountToken);
                    SaveDataManager.Save_Environment();

                    // ログインしましたのポップアップ
                    string message = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_3_1");//ログインしました。
                    PopupCommonOk ok = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;
                    ok.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), message, null, null, true);
                } ,
                (int errorCode,ErrorContainer container) =>
                {
                    ClickBlocker.Instance.CloseAll();
                    ErrorLogin(errorCode, container);
                });
        }
        #endregion

        #region private

        /// <summary>
        /// ログイン失敗時の処理.
        /// </summary>
        /// <param name="errorCode">エラーコード</param>
        /// <param name="container">エラー情報</param>
        void ErrorLogin(int errorCode, ErrorContainer container)
        {
            // Both special codes call ClearRequests. This branch keeps the credentials, so the
            // dialog uses its second text and its OK button retries Login with the same values.
            if (errorCode == -32006)//メール認証出来てない場合
            {
                ShowEmailVerificationIsNotCompleted();
                WebRequestManager.Instance.ClearRequests();
            }
            else if (errorCode == -32003)//メールアドレス、パスワードが違う場合
            {
                string message = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_4_1");//メールアドレスとパスワードが一致しません。
                PopupCommonOk ok = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;
                ok.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), message, null, null, true);
                WebRequestManager.Instance.ClearRequests();

                // Clearing the credentials means the next Login call opens the input popup instead
                // of resending the rejected pair.
                mailAddress_ = "";
                password_ = "";
            }
            else
            {
                // Every other code goes to the web request manager's default failure handling.
                WebRequestManager.DefaultFailureHandling(errorCode, container);//失敗時のデフォルト
            }
        }

        /// <summary>
        /// メール認証がまだ完了していないウインドウを表示する.
        /// </summary>
        void ShowEmailVerificationIsNotCompleted()
        {
            string title = ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm");
            string text = "";
            // The message depends only on whether both stored credentials are present.
            if (string.IsNullOrEmpty(mailAddress_) || string.IsNullOrEmpty(password_))
            {
                text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_5_1");
            }
            else
            {
                text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_5_2");
            }

            var dlg = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_3Button2", false, false) as Common3ButtonPopup;
            // If the opened popup is not a Common3ButtonPopup, the null check skips
            // initialization. OK retries Login, Cancel does nothing, and the third button opens
            // the entry popup in Link mode.
            dlg?.Initialize(title, text,
                new Common3ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => Login()),
                new Common3ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), () => { }, true, "se_common_cancel"),
                new Common3ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_6_1"), () =>
                {
                    //リンク!!
                    var entry = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", false, false) as PopupEntryIW;
                    entry.SetMode(PopupEntryIW.Mode.Link);
                }, false)
            );
        }

        #endregion

        #region const

        #endregion

        #region private data

        string authMailAddress_ = "";

        string mailAddress_ = "";

        string password_ = "";

        #endregion

    }
}
