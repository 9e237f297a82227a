/*
 * Wraps the account and login web requests. Each public request method reads device data and login
 * fields from UserInfoManager, builds a request body with a container's GetRequestData, and passes
 * it to WebRequestManager.StartRequest along with success and failure callbacks. The login and
 * link calls share one pattern around the device data's newUuid flag: it is cleared and saved
 * through SavePrefs only inside the success callback, so a failed request leaves the flag and the
 * stored data untouched. AccountDeviceTransfer chains two requests when no character exists yet,
 * creating an account first and transferring afterwards. SuccessMailSend, FaildEntryMailSend and
 * FaildTransferMailSend show popups for the outcome of these requests.
 */
using System;
using Delta.Avatar;
using static Delta.Avatar.UserInfomation;
using Delta.Core.Language;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Core.Utility
{
    public static class MiviVikLinkHandler
    {
        #region LoginRequest

        //ログイン (ソーシャルかデバイスで自動判定)
        public static void LoginSocial(string socialType, string socialId, Action success = null, Action<int, ErrorContainer> failure = null)
        {
            // The device password and location go into the request body now, while newUuid is
            // checked only later, inside the success callback after the server has answered.
            var du = UserInfoManager.Instance.UserInfo.DeviceInfo.GetData();

            // failure is passed through unchanged, so the caller's handler receives the raw error
            // code and ErrorContainer; success runs only after a successful response.
            WebRequestManager.Instance.StartRequest("login_social", WebRequestManager.ReceiveType.Json,
                LoginSocialConainer.GetRequestData(du.password, du.location, socialType, socialId), () =>
                {
                    // uuidのnew判定を戻す
                    if (du.newUuid)
                    {
                        du.newUuid = false;
                        // SavePrefs is reached only when the flag was set, so an ordinary login
                        // with no pending uuid writes nothing.
                        du.SavePrefs();

                    }
                    success?.Invoke();
                }, failure);
        }

        public static void LoginPc(Action success = null, Action<int, ErrorContainer> failure = null)
        {
            var du = UserInfoManager.Instance.UserInfo.DeviceInfo.GetData();
            // The account name and password come from linkLoginData rather than from parameters,
            // so they must be filled in before this call.
            string accountName = UserInfoManager.Instance.UserInfo.linkLoginData.accountName;
            string accountPassword = UserInfoManager.Instance.UserInfo.linkLoginData.accountPassword;

            WebRequestManager.Instance.StartRequest("login_pc", WebRequestManager.ReceiveType.Json,
                LoginPcContainer.GetRequestData(du.password, du.location, accountName, accountPassword), () =>
                {
                    // uuidのnew判定を戻す
                    if (du.newUuid)
                    {
                        du.newUuid = false;
                        du.SavePrefs();

                    }
                    success?.Invoke();
                }, failure);
        }

        public static void LoginHHID(Action success = null, Action<int, ErrorContainer> failure = null)
        {
            var du = UserInfoManager.Instance.UserInfo.DeviceInfo.GetData();
            // hhidState and hhidHash are read from UserInfo at call time and must already be set.
            string hhidState = UserInfoManager.Instance.UserInfo.hhidState;
            string hhidHash = UserInfoManager.Instance.UserInfo.hhidHash;

            WebRequestManager.Instance.StartRequest("/hhid/login", WebRequestManager.ReceiveType.Json,
            HHIDContainer.GetHHIDLoginRequestData(du.password, du.location, hhidState, hhidHash), () =>
            {
                // uuidのnew判定を戻す
                if (du.newUuid)
                {
                    du.newUuid = false;
                    du.SavePrefs();
                }

                success?.Invoke();
            }, failure);
        }

        // アカウントの引き継ぎ (メールアドレス ログイン用)
        public static void AccountDeviceTransfer(string mail, string pass, Action success = null, Action<int, ErrorContainer> failure = null)
        {
            // 引き継ぎを他端末で行うおそれがあるので
            // 引き継ぎを受ける側の端末でアカウントがなかったら
            // 一度端末でアカウントを作成した後に引き継ぎ
            if (UserInfoManager.Instance != null && string.IsNullOrEmpty(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid))
            {
                var du = UserInfoManager.Instance.UserInfo.DeviceInfo.GetData();

                //本人確認キュー付きアカウント登録
                WebRequestManager.Instance.StartRequest("account/create", WebRequestManager.ReceiveType.Json,
                    CreateAccountContainer.GetRequestData((int)DeviceTypeManager.Instance.RequestDevice, du.password, du.location), () =>
                    {
                        // In the success callback the create response is parsed from
                        // WebRequestManager.Instance.JsonText, and its characterUuid and
                        // accessToken are stored in LoginInfo before the transfer request is sent.
                        var ret = CreateAccountContainer.GetResponse(WebRequestManager.Instance.JsonText);

                        // Each field is written only while UserInfoManager.Instance exists.
                        if (UserInfoManager.Instance != null)
                        {
                            UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid = ret.__dat.characterUuid;
                        }
                        if (UserInfoManager.Instance != null)
                        {
                            UserInfoManager.Instance.UserInfo.LoginInfo.accountToken = ret.__dat.accessToken;
                        }

                        // The transfer is chained inside the create callback, so it starts only
                        // after account creation succeeds; if creation fails, the same failure
                        // handler runs and no transfer is sent.
                        AccountDeviceTransferAPI(mail, pass, success, failure);

                    }, failure);
            }
            else
            {
                // A character already exists, so the transfer request goes out directly.
                AccountDeviceTransferAPI(mail, pass, success, failure);
            }
        }

        private static void AccountDeviceTransferAPI(string mail, string pass, Action success = null, Action<int, ErrorContainer> failure = null)
        {
            var du = UserInfoManager.Instance.UserInfo.DeviceInfo.GetData();

            du = UserInfoManager.Instance.UserInfo.DeviceInfo.GetData();

            // The transfer body carries the device password plus the given mail and password;
            // location is not sent.
            WebRequestManager.Instance.StartRequest("account/device/transfer", WebRequestManager.ReceiveType.Json,
                AccountDeviceTransferContainer.GetRequestData(du.password, mail, pass), () =>
                {
                    // Unlike the login methods, a successful transfer always clears and saves
                    // newUuid, whether or not it was set.
                    du.newUuid = false;
                    du.SavePrefs();

                    success?.Invoke();
                }, failure);
        }

        // アカウント連携作成 (メールアドレス ログイン用)
        public static void AccountCreateLink(string mail, string pass, bool isEntry, Action success = null, Action<int, ErrorContainer> failure = null)
        {


            var du = UserInfoManager.Instance.UserInfo.DeviceInfo.GetData();

            // リクエスト送信時にまだ新規フラグが立っていなかったら新規扱いにしてuuid更新
            if (!du.newUuid)
            {
                // A fresh uuid is generated and flagged before the request body is built. If the
                // flag is still set, for example after an earlier attempt failed, the pending uuid
                // is reused instead of generating another.
                du.SetUuid();
                du.newUuid = true;
            }

            // isEntry is sent as 1 for true and 0 for false.
            WebRequestManager.Instance.StartRequest(
                "account/create_link",
                WebRequestManager.ReceiveType.Json,
                AccountCreateLinkContainer.GetRequestData(du.password, du.location, mail, pass, isEntry ? 1 : 0),
                 () =>
                 {
                     // uuidのnew判定を戻す
                     du.newUuid = false;
                     // Clearing and saving happen only on success; after a failure the flag stays
                     // set for the next attempt.
                     du.SavePrefs();
                     success?.Invoke();
                 }, failure);
        }

        
        // メールアドレス認証メール送信依頼
        public static void AccountMailLink(string mail, string pass, Action success = null, Action<int, ErrorContainer> failure = null)
        {
            // This request and the retry below pass success straight through and do not touch
            // device data or the flag.
            WebRequestManager.Instance.StartRequest("account/mail_link", WebRequestManager.ReceiveType.Json,
                AccountMailLinkContainer.GetRequestData(mail, pass),
                success, failure);
        }

        // メールアドレス認証メール再送依頼
        public static void AccountMailLinkRetry(string mail, string pass, Action success = null, Action<int, ErrorContainer> failure = null)
        {
            WebRequestManager.Instance.StartRequest("account/mail_link_retry", WebRequestManager.ReceiveType.Json,
               AccountMailLinkRetryContainer.GetRequestData(mail, pass),
               success, failure);
        }

        //ログインアカウント連携作成（メールアドレス・ソーシャル用）
        public static void AccountLink(string mail, string pass, bool isEntry, Action success = null, Action<int, ErrorContainer> failure = null)
        {
            // Sends only mail, password and the 1/0 entry flag, with no device data.
            WebRequestManager.Instance.StartRequest("account/link", WebRequestManager.ReceiveType.Json,
                AccountLinkContainer.GetRequestData(mail, pass, isEntry ? 1 : 0),
                  success, failure);
        }

        //ログインアカウント連携作成再送依頼
        public static void AccountLinkRetry(string mail, string pass, bool isEntry, Action success = null, Action<int, ErrorContainer> failure = null)
        {
            // Posts to account/create_link_retry with the same three fields as AccountLink.
            WebRequestManager.Instance.StartRequest("account/create_link_retry", WebRequestManager.ReceiveType.Json,
                  AccounCreatetLinkRetryContainer.GetRequestData(mail, pass, isEntry ? 1 : 0),
                  success, failure);
        }

        /// <summary>
        /// Opens the shared OK popup with a localized title and the given message; endFunc runs
        /// from the popup's second callback argument.
        /// </summary>
        public static void SuccessMailSend(string message, string url, Action endFunc)
        {
            ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false))
                .Initialize(Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_miviviklinkhandler_1_1"), message, null, () =>
                {
                    endFunc?.Invoke();
                }, true);
        }

        /// <summary>
        /// Errors fall into three groups. The first list only logs and keeps the generic
        /// registration text. The second shows a localized title with the server's errMsg. Any
        /// other code goes to WebRequestManager.DefaultFailureHandling and returns without a popup.
        /// For example, -15004 shows the server message, while -20002 shows the generic text.
        /// </summary>
        public static void FaildEntryMailSend(int errorCode, ErrorContainer container, Action endFunc = null)
        {
            string errorType = "登録失敗";
            string errorMsg = $"アカウントの登録に失敗しました。";

            switch (errorCode)
            {
                case -32004:
                case -32003:
                case -30000:
                case -20003:
                case -20002:
                case -15005:
                    // container.errMsg is read here and in the next group, so container must be
                    // non-null for these codes.
                    Debug.LogErrorFormat("[FaildEntryMailSend] errorCode:{0} => {1}", errorCode, container.errMsg);
                    break;
                case -40000:
                case -15013:
                case -15004:
                    errorType = ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_error_webrequestmanager_3_2");
                    errorMsg = container.errMsg;
                    break;
                default:
                    WebRequestManager.DefaultFailureHandling(errorCode, container);
                    return;
            }

            ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false))
                .Initialize(errorType, errorMsg, endFunc, null, true);
            // Pending requests are cleared only after a popup is shown; the default branch returns
            // before reaching this line.
            WebRequestManager.Instance.ClearRequests();
        }

        /// <summary>
        /// Same layout as FaildEntryMailSend for transfer errors, except that -32005 is added to
        /// the log-only list and -40000 swaps both texts for fixed send-failure wording instead of
        /// using errMsg.
        /// </summary>
        public static void FaildTransferMailSend(int errorCode, ErrorContainer container, Action endFunc = null)
        {
            string errorType = "引き継ぎ失敗";
            string errorMsg = $"データの引き継ぎに失敗しました。";

            switch (errorCode)
            {
                case -32005:
                case -32004:
                case -32003:
                case -30000:
                case -20003:
                case -20002:
                case -15005:
                    Debug.LogErrorFormat("[FaildTransferMailSend] errorCode:{0} => {1}", errorCode, container.errMsg);
                    break;
                case -40000:
                    errorType = "送信失敗";
                    errorMsg = "認証メールの送信に失敗しました。";
                    break;
                default:
                    WebRequestManager.DefaultFailureHandling(errorCode, container);
                    return;
            }

            ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false))
                .Initialize(errorType, errorMsg, endFunc, null, true);
            WebRequestManager.Instance.ClearRequests();
        }
        
        #endregion
    }
}
