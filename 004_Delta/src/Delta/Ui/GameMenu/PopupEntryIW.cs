/*
 * Runs an account popup that collects a mail address, a password and its confirmation, then either
 * creates a new account or links a mail address, depending on the mode set by SetMode before Start
 * runs. Each input's value-change handler filters the characters and calls InputTextCheck, which
 * enables the entry button only while all three fields are non-empty. TryEntry runs from the
 * button or from the focus controller. It checks the password length and the match, then calls
 * MiviVikLinkHandler with SuccesEntry and a failure handler for the mode, and shows a waiting
 * popup. On success every popup closes and a mail-check popup opens with the typed address and
 * password. On failure Retry opens a fresh copy of this popup, keeping the address unless the
 * error was -15013.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Android;
using Delta.SaveData;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Nothing here clears accepted_ once it is set, so each instance sends at most one request. A
    /// new attempt is handed to the freshly opened instance that Retry creates.
    /// </summary>
    public class PopupEntryIW : PopupBase
    {
        public enum Mode
        {
            Create, //!<アカウント作成
            Link, //!<連携
        }

        /// <summary>
        /// Inclusive password length bounds: TryEntry rejects lengths below 6 or above 30, and Init
        /// passes both numbers to the format of the password warning text.
        /// </summary>
        const int PASSWORD_MIN = 6;
        const int PASSWORD_MAX = 30;

        [SerializeField] private Text warningAddressEmpty;
        [SerializeField] private Text warningPasswordOut;
        [SerializeField] private Text warningMismatch;

        [SerializeField] private InputField mailAddressInput;
        [SerializeField] private InputField passwordInput;
        [SerializeField] private InputField passConfirmationInput;
        [SerializeField] private UiColliderButton termsOfServiceButton;
        [SerializeField] private Button entryButton;
        [SerializeField] private GameObject cancelButton;

        [SerializeField] private GameObject descriptionFrame1;
        [SerializeField] private GameObject descriptionFrame2;

        /// <summary>
        /// These flags are written by both InputTextCheck (true while a field is empty) and
        /// TryEntry (true for a failed validation rule), so their meaning depends on which of the
        /// two ran last.
        /// </summary>
        private bool addressWarning = false;
        private bool passwordWarning = false;
        private bool mismatchWarning = false;
        /// <summary>
        /// Set once TryEntry passes validation and sends a request; any later TryEntry call returns
        /// at once, which blocks a second submit while the request is in flight.
        /// </summary>
        private bool accepted_ = false;

        private List<Text> texts = new List<Text>();

        private Color entryButtonColor;
        [SerializeField] private RectTransform termsOfService;

        /// <summary>
        /// Red marks a warning as active; graycolor, a half-transparent black, is used only for the
        /// address warning when the address is well formed.
        /// </summary>
        private readonly Color redcolor = new Color(0.9f, 0.35f, 0.33f, 1.0f);
        private readonly Color graycolor = new Color(0.00f, 0.00f, 0.00f, 0.5f);

        /// <summary>
        /// Indexed by the TEXT_UI_NEWACCOUNTENTRYPOPUP enum values; Init hands this array and the
        /// enum names to LocalizeTextManager.SetUITexts, and Start overwrites the
        /// CUSTOM_POPUPENTRYIW_3_1 entry in Link mode.
        /// </summary>
        [SerializeField]
        [Core.Utility.EnumNamedArray(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYPOPUP))]
        private Text[] localizeTexts;

        /// <summary>
        /// Invoked from LeaveAction right after the close animation starts, before the coroutine
        /// waits for that animation to end.
        /// </summary>
        public Action leaveActionCallback;

        // ポップアップモード
        private Mode mode_;

        // 処理中ポップアップ
        private Common0ButtonPopup waitingPopup_;

        #region public初期化
        
        //モード設定  
        public void SetMode(Mode mode)
        {
            // Start reads mode_ to choose the description frame, so this must be called before
            // Start runs; Retry calls it right after OpenPopup returns.
            this.mode_ = mode;
        }

        #endregion

        #region Unity message

        private void Start()
        {
            // When the app language is English, the terms-of-service element is moved to a fixed
            // local x and y, with z taken from its world position.
            if (ApplicationLanguage.Instance.Language == ApplicationLanguage.Instance.Code.GetCode(SystemLanguage.English))
            {
                this.termsOfService.localPosition = new Vector3(195.0f, -19.0f, this.termsOfService.transform.position.z);
            }


            // モードで画面変更
            if (Mode.Create == this.mode_)
            {
                this.descriptionFrame1.SetActive(true);
                this.descriptionFrame2.SetActive(false);
            }
            else if (Mode.Link == this.mode_)
            {
                // Link mode shows the second description frame and replaces the
                // CUSTOM_POPUPENTRYIW_3_1 text with the localized link guidance string.
                this.descriptionFrame1.SetActive(false);
                this.descriptionFrame2.SetActive(true);

                // リンクモードの誘導文設定
                this.localizeTexts[(int)Core.Language.LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYPOPUP.CUSTOM_POPUPENTRYIW_3_1]
                    .text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_3_1");
            }

            // The button starts disabled, and InputTextCheck then sets it from the current field
            // contents. For example, an address pre-filled by SetAllElement still leaves the
            // button off until both password fields hold text.
            this.entryButton.interactable = false;
            InputTextCheck();
            // The focus controller's callback runs TryEntry directly, regardless of the button's
            // interactable state, which is why TryEntry repeats every check itself.
            InputFocusController.Initialize(this.gameObject, (InputField _) =>
            {
                TryEntry();
            });

            if (!AppConfig.IsCloudGaming)
            {
                // Outside cloud gaming, the mail field takes focus as soon as the popup starts.
                this.mailAddressInput.ActivateInputField();
            }
        }
        #endregion

        #region コルーチン

        /// <summary>
        /// A visible cancel button is used when the device type is ordered below type6DoF or the UI
        /// is 3D. Otherwise a cancel screen is created under this transform, and it closes the
        /// popup.
        /// </summary>
        protected override IEnumerator Init()
        {
            // 戻るボタンの表示
            if (DeviceTypeManager.Device.type6DoF > SingletonMonoBehaviour<DeviceTypeManager>.Instance.device ||
                SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                this.cancelButton.SetActive(true);
            }
            else
            {
                // キャンセルキー生成
                PopupManager.Instance.CreateCancelScreen(this.transform, () =>
                {
                    Close();
                });
            }

            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, this.localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYPOPUP)));


            if (warningPasswordOut != null)
            {
                var passwordOutSetText = warningPasswordOut?.GetComponent<Text>();
                if (passwordOutSetText != null)
                {
                    // Fills the password-range warning with the bounds, passing "6" and "30" as
                    // the two format arguments.
                    passwordOutSetText.text = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_2_1"), PASSWORD_MIN.ToString(), PASSWORD_MAX.ToString());
                }
            }
            yield return null;
        }
        #endregion

        #region ボタンアクション

        #region メールアドレス

        // アドレスinput onvalueで半角英数字・記号のみに修正
        public void RestrictMailAddress(string text)
        {
            // Every character outside ASCII letters, digits and the listed symbols is removed from
            // each edit, and the result is written back; for example, typing "a b" leaves "ab".
            // The button state is then re-evaluated.
            Regex rex = new Regex((@"[^a-zA-Z0-9-@._+*/=!?#$%&\{|}'^`~]"));
            this.mailAddressInput.text = rex.Replace(text, String.Empty);

            InputTextCheck();
        }

        public bool IsMailAddress(string input)
        {
            if (String.IsNullOrEmpty(input))
            {
                return false;
            }

            return Regex.IsMatch(input, @"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,4}$", RegexOptions.IgnoreCase);
        }
        #endregion

        #region パスワード

        // パスワードinput onvalueで半角英数字・記号のみに修正
        public void RestrictPassword(string text)
        {
            // Keeps only the characters matched by the class, writes the result back and
            // re-evaluates the entry button; for example, "ab-12" becomes "ab12".
            Regex rex = new Regex((@"[^a-zA-z0-9]"));
            this.passwordInput.text = rex.Replace(text, String.Empty);

            InputTextCheck();
        }
        #endregion

        #region パスワード確認

        // パスワード確認input onvalueで半角英数字・記号のみに修正
        public void RestrictConfirmation(string text)
        {
            // Applies the same filtering as RestrictPassword to the confirmation field, so that
            // TryEntry's equality test compares the filtered text of both fields.
            Regex rex = new Regex((@"[^a-zA-z0-9]"));
            this.passConfirmationInput.text = rex.Replace(text, String.Empty);

            InputTextCheck();
        }
        #endregion

        #region なりすまし防止警告文送信
        /// <summary>
        /// なりすまし防止警告文送信処理.
        /// 新規作成したアカウントの認証メールが認証ボタンを押される段階で送信されます
        /// </summary>
        public void TryEntry()
        {
            //二重押下防止
            if (this.accepted_)
            {
                return;
            }

            // Clearing the flags first makes each attempt report only its own failures.
            this.addressWarning = false;
            this.passwordWarning = false;
            this.mismatchWarning = false;

            // 必須入力確認
            if (String.IsNullOrEmpty(this.mailAddressInput.text))
            {
                this.addressWarning = true;
            }

            //　パスワード確認
            if (this.passwordInput.text.Length < PASSWORD_MIN || PASSWORD_MAX < this.passwordInput.text.Length)
            {
                this.passwordWarning = true;
            }
            // パスワード判定
            else if (!this.passwordInput.text.Equals(this.passConfirmationInput.text))
            {
                this.mismatchWarning = true;
            }

            // エラー文章表示
            if (this.warningAddressEmpty != null)
            {
                // Every attempt shows all three warning labels. The password and mismatch labels
                // are always red, and the address label turns gray only for a well-formed address.
                this.warningAddressEmpty.gameObject.SetActive(true);
                if (String.IsNullOrEmpty(this.mailAddressInput.text) || !IsMailAddress(this.mailAddressInput.text))
                {
                    this.warningAddressEmpty.color = this.redcolor;
                }
                else
                {
                    this.warningAddressEmpty.color = this.graycolor;
                }
            }
            if (this.warningPasswordOut != null)
            {
                this.warningPasswordOut.gameObject.SetActive(true);
                this.warningPasswordOut.color = this.redcolor;
            }

            if (this.warningMismatch != null)
            {
                this.warningMismatch.gameObject.SetActive(true);
                this.warningMismatch.color = this.redcolor;
            }

            // Any failed rule clears both password fields but keeps the address, and no request is
            // sent.
            if (this.addressWarning ||
                this.passwordWarning ||
                this.mismatchWarning)
            {
                //必須入力が未入力の場合は終了
                this.passwordInput.text = String.Empty;
                this.passConfirmationInput.text = String.Empty;
                return;
            }

            // Set before the request starts, so a second submit during the network call is
            // ignored. Create mode sends the create request. Link mode sends a first link request
            // when AccountLinkageManager holds no auth mail address, and a resend otherwise. Both
            // modes pass SuccesEntry for success and then open the waiting popup.
            this.accepted_ = true;

            // 作成モード
            if (Mode.Create == this.mode_)
            {
                // MiviVik新アカウントメール判定送信
                MiviVikLinkHandler.AccountCreateLink(mailAddressInput.text, passwordInput.text, true,
                    SuccesEntry, CreateFailedEntry);

                // 処理中ポップアップ表示
                OpenWaitingPopup();
            }
            // 連携モード
            else if(Mode.Link == this.mode_)
            {
                // 認証メールが未送信かそうでないか判定
                if (String.IsNullOrEmpty(SingletonMonoBehaviour<AccountLinkageManager>.Instance.authMailAddress))
                {
                    //初回、連携メールアドレス判定送信
                    MiviVikLinkHandler.AccountMailLink(mailAddressInput.text, passwordInput.text,
                        SuccesEntry, LinkFailedEntry);
                }
                else
                {
                    //再送処理
                    MiviVikLinkHandler.AccountMailLinkRetry(mailAddressInput.text, passwordInput.text,
                        SuccesEntry, LinkFailedEntry);
                }

                // 処理中ポップアップ表示
                OpenWaitingPopup();
            }
        }
        #endregion

        #region  処理中表示

        //! 処理中ポップアップ表示
        private void OpenWaitingPopup()
        {
            // The popup is kept in waitingPopup_, so CloseWaitingPopup can close it when a success
            // or failure callback arrives.
            this.waitingPopup_ = (Common0ButtonPopup)PopupManager.Instance.OpenPopup(
                "Prefab/Menu/_Main/PopupCommon_0Button", true);

            // 処理中
            this.waitingPopup_.Initialize(
                 ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_processing"),
                 ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_8_1"));
        }

        //! 処理中ポップアップを閉じる
        /// <param name="callback">ポップアップ閉じきってからのコールバック</param>
        private void CloseWaitingPopup(Action callback = null)
        {
            // The reference is cleared after Close, and with no waiting popup stored the callback
            // runs at once, so follow-up steps still happen.
            if (this.waitingPopup_ != null)
            {
                this.waitingPopup_.Close(callback);
                this.waitingPopup_ = null;
            }
            else
            {
                // ポップアップ未閉じ
                if (callback != null)
                {
                    callback.Invoke();
                }
            }
        }
        #endregion

        #region ポップアップ閉じる
        // エントリー成功
        private void SuccesEntry()
        {
            // ポップアップを閉じてメール認証確認画面表示
            this.CloseWaitingPopup(() =>
            {
                // Once the waiting popup has finished closing, every popup, this one included, is
                // closed before OpenCompleteSend runs.
                PopupManager.Instance.CloseAllPopup(this.OpenCompleteSend);
            });
        }

        /// <summary>
        /// Opens the mail-check popup that matches mode_ and hands it the typed address and
        /// password. The fields are checked against null because this popup has already been closed
        /// when this runs.
        /// </summary>
        private void OpenCompleteSend()
        {
            // 作成モード
            if (Mode.Create == this.mode_)
            {
                // アカウント作成メール判定送信ポップアップ
                var newAccountentry = (PopupEntryIWMailCheck)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryMailCheckPopup");
                if (this.mailAddressInput != null && this.passwordInput != null)
                {
                    newAccountentry.Initialize(this.mailAddressInput.text, this.passwordInput.text);
                }
            }
            // 連携モード
            else if (Mode.Link == this.mode_)
            {
                // アカウント連携メール判定送信ポップアップ
                var linkAccountentry = (PopupLinkAccountEntryMailCheck)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/LinkAccountEntryMailCheckPopup");
                if (this.mailAddressInput != null && this.passwordInput != null)
                {
                    linkAccountentry.Initialize(this.mailAddressInput.text, this.passwordInput.text);
                }
            }
        }
        #endregion

        #region 再度入力を促す

        /// <summary>左上のリターンボタンなどでToモードに移動する場合に初期化をする</summary>
        /// <param name="mode">再度表示する画面のモード</param>
        public void Retry(Mode mode, int errorCode)
        {
            // Only -15013 also clears the address; for any other code the address is kept so the
            // reopened popup is pre-filled with it.
            if (-15013 == errorCode) // -15013 エラー:ENTRY_ALREADY_USED_MAIL
            {
                // 登録済みメール入力エラーの場合はメールアドレスも消去する
                this.mailAddressInput.text = String.Empty;
            }

            this.passwordInput.text = String.Empty;
            this.passConfirmationInput.text = String.Empty;

            // The lambda reads the address after all popups have closed, so the new instance
            // receives the kept address, or an empty one after -15013. SetMode is called on it
            // before its Start runs.
            PopupManager.Instance.CloseAllPopup(() =>
            {
                PopupEntryIW newaccountEntryPopup =
                    (PopupEntryIW)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup");
                newaccountEntryPopup.SetAllElement(this.mailAddressInput.text);
                newaccountEntryPopup.SetMode(mode);
            });
        }
        #endregion

        #region アカウント作成、アカウント連携失敗時処理

        /// <summary>
        /// Leaves the error display to FaildEntryMailSend, whose callback reopens this form in
        /// Create mode and passes the code on so that -15013 clears the address.
        /// </summary>
        public void CreateFailedEntry(int errorCode, ErrorContainer errorContainer)
        {
            // 失敗時ポップアップを適切なポップアップ表示
            MiviVikLinkHandler.FaildEntryMailSend(errorCode, errorContainer,
                () =>
                {
                    Retry(Mode.Create, errorCode);
                });
        }

        // リンクモード失敗時
        public void LinkFailedEntry(int errorCode, ErrorContainer errorContainer)
        {
            // The waiting popup closes first, then the code decides the outcome. -32006 and -32004
            // show an OK-only message and end the flow. -15013 names the address and retries in
            // Link mode once confirmed. Any other code falls back to FaildEntryMailSend. The three
            // named codes also clear the queued web requests.
            this.CloseWaitingPopup(() =>
            {

                if (-32006 == errorCode)  // -32006 エラータイプ：認証メール送信後、一定時間経過しており、認証メール再送できない
                {
                    var title = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_6_1");
                    var message = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_6_2");

                    PopupCommonOk reSendNotYetPopups = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    reSendNotYetPopups.Initialize(title, message, null, null, true);

                    // リクエスト処理をリセット
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                }
                else if (-15013 == errorCode) // エラー:ENTRY_ALREADY_USED_MAIL
                {
                    // The typed address is inserted into the localized already-used message.
                    var message = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_4_1"), this.mailAddressInput.text);

                    PopupCommonOk usedMailPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    usedMailPopup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        message,
                        () => { Retry(Mode.Link, errorCode); },
                        null,
                        true);

                    // リクエスト処理をリセット
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                }
                else if (-32004 == errorCode) // エラータイプ :他のアカウントに同メールアドレスがリンク済み
                {
                    var message = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_5_1"),this.mailAddressInput.text);

                    PopupCommonOk alreadyLinkPopups = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    alreadyLinkPopups.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        message,
                        null,
                        null,
                        true);

                    // リクエスト処理をリセット
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                }
                else
                {
                    MiviVikLinkHandler.FaildEntryMailSend(errorCode, errorContainer,
                        () =>
                        {
                            Retry(Mode.Link, errorCode);
                        });
                }
            });
        }
        #endregion

        // 利用規約を表示
        public void ShowTermsOfService()
        {
            // Hides the popup stack while the full-screen web view shows the terms; the web view's
            // close callback shows it again.
            PopupManager.Instance.HidePopupChild();
            SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(ProductURL.Instance.TermsOfService,
                () =>
                {
                    PopupManager.Instance.ShowPopupChild();
                });
        }
        #endregion //ボタンアクション

        #region private処理

        // 登録ボタン切り替え
        public void InputTextCheck()
        {
            // Each flag becomes true exactly when its field is empty, whatever its previous value.
            // For example, an address, a password of "abc" and an empty confirmation leave the
            // button disabled.
            this.addressWarning = RequiredInputCheck(this.mailAddressInput.text, this.addressWarning);
            this.passwordWarning = RequiredInputCheck(this.passwordInput.text, this.passwordWarning);
            this.mismatchWarning = RequiredInputCheck(this.passConfirmationInput.text, this.mismatchWarning);

            if (this.addressWarning ||
                this.passwordWarning ||
                this.mismatchWarning)
            {
                // 入力項目が未入力の場合、ボタンを非活性にする
                this.entryButton.interactable = false;
            }
            else
            {
                // 入力項目が全て入力済みの場合、ボタンを活性にする
                this.entryButton.interactable = true;
            }
        }

        //入力チェック
        private bool RequiredInputCheck(string mandatoryText, bool warningFlag)
        {
            // The result depends only on whether the text is null or empty; the incoming
            // warningFlag is always overwritten.
            if (string.IsNullOrEmpty(mandatoryText))
            {
                warningFlag = true;
            }
            else
            {
                warningFlag = false;
            }

            return warningFlag;
        }

        #region contoroller用関数
        /// <summary>
        /// Starts the close animation, fires leaveActionCallback immediately, then yields until
        /// CheckAnimationEnd finishes.
        /// </summary>
        protected override IEnumerator LeaveAction()

        {

            this.CloseAnimation();

            if (leaveActionCallback != null)
                leaveActionCallback.Invoke();
            yield return this.StartCoroutine(this.CheckAnimationEnd());
        }

        public void Cancel()
        {
            this.Close();
        }
        #endregion

        /// <summary>
        /// Each time the popup enters, all three warnings are shown in red, and the address warning
        /// is then turned gray if the current address is well formed.
        /// </summary>
        protected override IEnumerator EnterAction()
        {
            if (this.warningAddressEmpty != null)
            {
                this.warningAddressEmpty.gameObject.SetActive(true);
                this.warningAddressEmpty.color = this.redcolor;
            }

            if (this.warningPasswordOut != null)
            {
                this.warningPasswordOut.gameObject.SetActive(true);
                this.warningPasswordOut.color = this.redcolor;
            }

            if (this.warningMismatch != null)
            {
                this.warningMismatch.gameObject.SetActive(true);
                this.warningMismatch.color = this.redcolor;
            }
            if (String.IsNullOrEmpty(this.mailAddressInput.text) || !IsMailAddress(this.mailAddressInput.text))
            {
                this.warningAddressEmpty.color = this.redcolor;
            }
            else
            {
                this.warningAddressEmpty.color = this.graycolor;
            }

            yield return base.EnterAction();
        }
        /// <summary>
        /// Pre-fills the address on the popup that Retry opens. It does not call InputTextCheck;
        /// Start updates the button when it runs.
        /// </summary>
        public void SetAllElement(string mailaddress)
        {
            if (this.mailAddressInput != null)
            {
                this.mailAddressInput.text = mailaddress;
            }
        }

        #endregion //private処理
    }
}
