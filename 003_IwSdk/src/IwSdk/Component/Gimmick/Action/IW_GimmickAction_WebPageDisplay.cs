/*
 * Web-page action data: an operation, an int URLAssign_ and a flag for using the viewer. Beyond
 * reporting its type, the class adds no behavior.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Webページの操作
    /// </summary>
    public class IW_GimmickAction_WebPageDisplay : IW_GimmickActionCluster
    {
        /// <summary>
        /// 操作
        /// </summary>
        public enum Operation
        {
            /// <summary>
            /// 無し
            /// </summary>
            None,
            /// <summary>
            /// Toggle through ZoomOutLocal take the values 1 to 8 after None's 0. Among the aliases
            /// below, TOGGLE_PUSH_PRESSED and WebPage both equal ToViewer (6), so either name gives
            /// the same value.
            /// </summary>
            Toggle,
            On,
            Off,
            NextURL,
            PrevURL,
            ToViewer,
            ZoomInLocal,
            ZoomOutLocal,
            // The same values under the names the app uses.
            TOGGLE_DISPLAY = Toggle, CHANGE_PAGE_SPECIFY = On, CLOSE_PAGE = Off, CHANGE_PAGE_FORWARD = NextURL, CHANGE_PAGE_BACK = PrevURL, TOGGLE_PUSH_PRESSED = ToViewer, WebPage = ToViewer, ZOOM_IN = ZoomInLocal, ZOOM_OUT = ZoomOutLocal,
        }

        /// <summary>
        /// Passed out unchanged through URLAssign; this class does not range-check it.
        /// </summary>
        [SerializeField]
        int URLAssign_;
        [SerializeField]
        Operation operation_;
        [SerializeField]
        bool useViewer_;

        public int URLAssign => URLAssign_;
        public Operation OperateAction => operation_;

        public bool IsUseViewer()
        {
            return useViewer_;
        }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.WebPageDisplay;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
