/*
 * Gives the emote endpoints their failure handler, which hands every error code and container
 * straight to WebRequestManager.DefaultFailureHandling.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;

namespace Delta.Network.Container
{
    public static class EmoteError
    {
        /// <summary>
        /// EmoteList.Request clears its once flag before calling this, so a later call can send the
        /// list request again.
        /// </summary>
        public static void ErrorHandling(int errCode, ErrorContainer container)
        {
            WebRequestManager.DefaultFailureHandling(errCode, container);
        }

        static void ErrorContinue(int api, ErrorContainer err)
        {
            ErrorPopup popup = ErrorPopup.CreateTypeAPI(err.errMsg, err.errCode);
            popup.ContinueButtonSetting(
                (UiColliderBase _continue) =>
                {
                    SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                    popup.Close();
                },
                (UiColliderBase title) =>
                {
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                }
            );
        }
    }
}
