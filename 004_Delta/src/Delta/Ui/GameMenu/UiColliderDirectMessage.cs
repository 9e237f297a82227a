/*
 * Button that routes a click to a direct-message component according to the State chosen in the
 * inspector. DMSwitch.InitUICollider calls Initialize with the owning transform, and BtAction then
 * looks up DMSwitch, PopupDMLog, PopupDirectMessage or a grid cell on that transform. Until then
 * parent_ is null and those cases do nothing. After a session, send, delete or refresh action,
 * further clicks on the same button are ignored for half a second.
 */
using UnityEngine;
using Delta.Network;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{

    public class UiColliderDirectMessage : UiColliderButton
    {
        /// <summary>
        /// Values are grouped by explicit starts: the open states follow NONE as 1 to 3, session
        /// actions start at 10, message actions at 20, and close and the custom callback use 254
        /// and 255, the top of the byte range.
        /// </summary>
        public enum State : byte
        {
            NONE
            , DM_OPEN
            , DM_OPEN_SESSION_LIST
            , DM_OPEN_MESSAGE

            , DM_SELECT_SESSION = 10
            , DM_UPDATE_SESSION

            , DM_SEND_MESSAGE = 20
            , DM_DELETE_ALL_MESSAGE
            , DM_DELETE_MESSAGE
            , DM_UPDATE_MESSAGE

            , POPUP_CLOSE = 254
            , COSTUM = 255
        }
        [SerializeField]
        private State buttonState;
        private Transform parent_ = null;

        // 入力規制が必要か
        private const float INPUT_RESTRICT = 0.5f;
        private float restrictStartTime = 0;

        new private void Start()
        {
            // Close buttons switch their sound to the cancel effect.
            if ( buttonState == State.POPUP_CLOSE )
            {
                sePath = "se_common_cancel";
            }
        }

        protected override void BtAction()
        {
            // 入力規制中の場合
            if ( IsRestrict() )
            {
                // Open, close and custom clicks never start a restriction, but they are still
                // ignored while one from an earlier click on this button is running.
                return;
            }

            switch ( buttonState )
            {
                case State.DM_OPEN:
                    parent_?.GetComponent<DMSwitch>()?.Open();
                    break;

                case State.DM_OPEN_SESSION_LIST:
                    parent_?.GetComponent<DMSwitch>()?.Open( DMSwitch.DM_POPUP_TYPE_SESSION_LIST );
                    break;

                case State.DM_OPEN_MESSAGE:
                    parent_?.GetComponent<DMSwitch>()?.Open( DMSwitch.DM_POPUP_TYPE_MESSAGE );
                    break;

                case State.DM_SELECT_SESSION:
                    SetRestrict();
                    parent_?.GetComponent<DMLogGridScrollCell>()?.OnSelect();
                    break;
                case State.DM_UPDATE_SESSION:
                    SetRestrict();
                    parent_?.GetComponent<PopupDMLog>()?.OnUpdateList();
                    break;

                case State.DM_SEND_MESSAGE:
                    SetRestrict();
                    parent_?.GetComponent<PopupDirectMessage>()?.OnSend();
                    break;

                case State.DM_DELETE_ALL_MESSAGE:
                    SetRestrict();
                    parent_?.GetComponent<PopupDirectMessage>()?.OnDeleteAll();
                    break;
                case State.DM_DELETE_MESSAGE:
                    SetRestrict();
                    parent_?.GetComponent<DirectMessageGridScrollCell>()?.OnDelete();
                    break;

                case State.DM_UPDATE_MESSAGE:
                    SetRestrict();
                    parent_?.GetComponent<PopupDirectMessage>()?.OnUpdateList();
                    break;

                case State.POPUP_CLOSE:
                    // Closes whatever PopupManager.GetPopup returns; the close does nothing if
                    // that call yields null.
                    PopupManager.Instance.GetPopup()?.Close();
                    break;

                // コールバック
                case State.COSTUM:
                    // COSTUM passes this button to callback_; with no callback set, the click does
                    // nothing.
                    if ( callback_ != null )
                    {
                        callback_( this );
                    }
                    break;

                default:
                    Debug.LogWarning( "Not Set Button State : " + name );
                    break;
            }
        }

        public bool IsButtonState( State btnState )
        {
            return ( buttonState == btnState );
        }


        /// <summary>
        /// 入力規制中かどうかのチェック
        /// </summary>
        private bool IsRestrict()
        {
            // restrictStartTime 0 means no restriction. For example, after SetRestrict at
            // Time.time 10.0, clicks at 10.3 and at exactly 10.5 are ignored, while one at 10.6
            // clears the restriction and proceeds.
            if ( restrictStartTime > 0 )
            {
                if ( Time.time - restrictStartTime > INPUT_RESTRICT )
                {
                    restrictStartTime = 0;
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// 入力規制開始を設定
        /// </summary>
        private void SetRestrict()
        {
            restrictStartTime = Time.time;
        }


        /// <summary>
        /// collider初期化
        /// </summary>
        public bool Initialize( Transform _parent )
        {
            // If the base Initialize fails, false is returned and parent_ keeps its previous
            // value.
            if ( !Initialize() )
            {
                return false;
            }
            parent_ = _parent;

            return true;
        }

    }
}
