/*
 * Keeps a share message, URL and image path passed to Initialize. It exposes button handlers that
 * open a fixed social page in a full-screen webview or copy a fixed address to the system
 * clipboard.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Webview;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    public class PopupShareSelect : PopupBase
    {
        private string message;
        private string url;
        private string imagePath;

        public void Initialize(string message, string url = "", string imagePath = null)
        {
            this.message = message;
            this.url = url;
            this.imagePath = imagePath;
        }

        public void TwitterShare()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full("https://twitter.com/home?lang=ja");
        }

        public void FaceBookShare()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full("https://www.facebook.com/");
        }

        public void Event3()
        {
            // GUIUtility.systemCopyBuffer writes the address to the OS clipboard, and no
            // confirmation is shown here.
            GUIUtility.systemCopyBuffer = "https://web.share.example/";
        }
    }
}
