/*
 * Tab button in the game menu whose click action depends on its buttonState; only WorldDetail does
 * anything, opening the world detail popup for the room the user has joined.
 */
using UnityEngine;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class UiColliderTab : UiColliderButton
    {

        //----------------------------------------
        // 内部定義
        //----------------------------------------
        private enum State
        {
            None,
            SideTabMenu,
            Event,
            News,
            Log,
            Option,
            WorldDetail,
        }

        //----------------------------------------
        // メンバ変数
        //----------------------------------------
        [SerializeField]
        private State buttonState;

        private bool delayCheck;

        /// <summary>
        /// Initializes a NodeBase on the same object with null instead of calling base.Initialize,
        /// and always reports success.
        /// </summary>
        public override bool Initialize()
        {
            NodeBase nodeBase = this.GetComponent<NodeBase>();
            if (nodeBase)
            {
                nodeBase.Initialize(null);
            }

            return true;
        }

        protected override void BtAction()
        {
            switch (buttonState)
            {
                case State.WorldDetail:
                    // The popup gets the current join room info, its buttons are switched off and
                    // its live join count is requested.
                    var popup = (WorldDetail)PopupManager.Instance.OpenPopup("WorldDetail", false, false);
                    popup.InitializeRoom(Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.JoinRoomInfo);
                    popup.ButtonActive(false);
                    popup.RealTimeRoomJoinNum();
                    break;
                // These states are valid but take no action here; only None and unlisted values
                // log a warning.
                case State.SideTabMenu:
                case State.Event:
                case State.News:
                case State.Log:
                case State.Option:
                    break;
                default:
                    Debug.LogWarning("Not Set Button State : " + this.name);
                    break;
            }
        }

    }
}
