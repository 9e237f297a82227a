/*
 * Holds the address and password from the link entry form. Decision asks for the confirmation mail
 * again through AccountLinkRetry, with callbacks that do nothing. OKButton closes the popup,
 * stores the address as the auth mail address in AccountLinkageManager, and logs in with the
 * stored address and password.
 */
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class PopupLinkAccountEntryMailCheck : PopupBase
    {
        private string mailAddress_ = "";
        private string password_ = "";

        public void Initialize(string mailAddress,string password)
        {
            this.mailAddress_ = mailAddress;
            this.password_ = password;
        }

        public void Decision()
        {
            MiviVikLinkHandler.AccountLinkRetry(mailAddress_, password_, false,
                () =>
                {
                    // メール送信完了
                },
                (int errorCode, ErrorContainer _) =>
                {
                    // エラーが発生しました
                });
        }

        public void OKButton()
        {
            this.Close();

            SingletonMonoBehaviour<AccountLinkageManager>.Instance.SetAuthMailAddress(mailAddress_);
            SingletonMonoBehaviour<AccountLinkageManager>.Instance.Login(mailAddress_, password_);
        }
    }
}
