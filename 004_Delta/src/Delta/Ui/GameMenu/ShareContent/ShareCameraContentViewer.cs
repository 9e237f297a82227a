/*
 * Shows a shared camera view panel tied to a monitor name, and routes clicks on both close
 * colliders to the close action the caller supplies.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.ShareContent
{
    public class ShareCameraContentViewer : MonoBehaviour
    {
        [SerializeField] private Image screen_;
        [SerializeField] private Common.UiColliderCallbacker callbackerCloseBase;
        [SerializeField] private Common.UiColliderCallbacker callbackerCloseScreen;

        private string attachMonitorName_;

        private System.Action parentCloseAction_;

        public string GetMonitorName => attachMonitorName_;

        /// <summary>
        /// Call this before any close click. With no closeAction, clicking close does nothing,
        /// since OnClickedClose only invokes the stored action.
        /// </summary>
        public void Initialize(string monitorName, System.Action closeAction = null)
        {
            parentCloseAction_ = closeAction;
            attachMonitorName_ = monitorName;
            callbackerCloseBase.Callback = OnClickedClose;
            callbackerCloseScreen.Callback = OnClickedClose;
        }

        public void OnClickedClose()
        {
            parentCloseAction_?.Invoke();
        }

        /// <summary>
        /// Returns the object of the screen image so the caller can place the camera output there.
        /// </summary>
        public GameObject GetShareCameraScreen()
        {
            return screen_.gameObject;
        }
    }
}
