using System;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Shown after a create request succeeds. It holds the credentials so the confirmation mail can
    /// be requested again.
    /// </summary>
    public class PopupEntryIWMailCheck : PopupBase
    {
        [Header("メールアドレス")]
        [SerializeField] string mailAddress = "";

        [Header("パスワード")]
        [SerializeField] string passWord = "";
        
        [SerializeField]
        [Core.Utility.EnumNamedArray(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYMAILCHECKPOPUP))]
        private Text[] localizeTexts;

        /// <summary>
        /// Localized texts are set here instead of in Start, so this must be called right after the
        /// popup opens.
        /// </summary>
        public void Initialize(string mailaddress, string password)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(base.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYMAILCHECKPOPUP)));

            this.mailAddress = mailaddress;
            this.passWord = password;
        }

        //! OKボタン
        public void OKButton()
        {
            // Opens the login popup and closes this one. The local is unused.
            // Opened once this one has closed: closed after the open, the manager closed its current popup, the login popup.
            this.Close(() =>
            {
                var loginPopup = (PopupLoginAccount)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup");
            });
        }

        // 確認メ-ル再要求
        public void Decision()
        {
            // Requests the confirmation mail again with the stored credentials. Both success and
            // failure are ignored.
            MiviVikLinkHandler.AccountLinkRetry(mailAddress, passWord, false,
                () =>
                {
                },
                (int errorCode, ErrorContainer errorContainer) =>
                {
                            // エラーが発生しました
                
                });
        }
    }
}
