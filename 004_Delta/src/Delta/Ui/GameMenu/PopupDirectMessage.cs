/*
 * Conversation popup for one session partner, identified by uuid. Initialize records the partner
 * and fills the header, then either locks the popup through SetBlockUser when _blockUser is set or
 * loads the message list. SetList fetches messages from the DirectMessage singleton, fills the
 * grid and then asks the server to mark the partner's unread ones read. OnSend passes the block
 * flag, the send-rate limit, the PC input adjustment and CheckMessage before sending; when the
 * reply arrives it reloads the list and counts the send. Sending, deleting all and refreshing all
 * stop early while blockUser is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;
using Delta.Core.Language;
using Delta.Core.Rendering;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class PopupDirectMessage : PopupBase
    {
        [SerializeField]
        private DirectMessageGridScrollView gridScrollView;
        [SerializeField]
        private Text HCharaName = null;
        [SerializeField]
        private Text HCharaUuid = null;
        [SerializeField]
        private InputField ifMessage = null;
        [SerializeField]
        private Text ifPlaceholder = null;
        [SerializeField]
        private GameObject notification = null;
        [SerializeField]
        private UiColliderDirectMessage[] uicol;

        /// <summary>
        /// Partner of this popup; every request and every grid row uses these values.
        /// </summary>
        private string sessionCharacterName = "";
        private string sessionCharacterUuid = "";
        /// <summary>
        /// Last row id handed out by GetNodeID; it only grows.
        /// </summary>
        private int idCnt_ = 0;

        /// <summary>
        /// Placeholder look captured in Awake, before SetBlockUser can overwrite it.
        /// </summary>
        private string defaultPlaceholderString = "";
        private Color defaultPlaceholderColor = Color.white;

        // 連投規制
        private const int CONTINUOUS_MAX = 3;
        /// <summary>
        /// continuousNum counts sends whose reply has arrived, and at CONTINUOUS_MAX OnSend refuses
        /// to send. inputCount only grows, so once the first reply arrives Update keeps adding
        /// frame time and clears the count and timer every 30 seconds. The window therefore repeats
        /// rather than starting at each send. For example, three replies in the first 10 s of a
        /// window block sending for about 20 s more.
        /// </summary>
        private const float CONTINUOUS_TIME = 30f;
        private uint inputCount = 0;
        int continuousNum = 0;
        float continuousTimer = 0;



        // ブロック関連
        private bool blockUser = false;             //ブロックしていた

        /// <summary>
        /// Text inside the notification banner, found in Awake.
        /// </summary>
        private Text noticeText = null;




        private void Awake()
        {

            // Buttons need this transform before any click, so their BtAction can call OnSend,
            // OnDeleteAll and OnUpdateList on this popup.
            DMSwitch.InitUICollider( uicol, transform );

            if ( ifPlaceholder != null )
            {
                defaultPlaceholderString = ifPlaceholder.text;
                defaultPlaceholderColor = ifPlaceholder.color;
            }

            if ( notification != null )
            {
                noticeText = notification.GetComponentInChildren<Text>();
                // The banner stays hidden until SetBlockUser shows it.
                notification.SetActive( false );
            }
        }


        private void Update()
        {
            // Nothing accumulates before the first send reply, since inputCount starts at 0.
            if ( inputCount > 0 )
            {
                continuousTimer += Time.deltaTime;

                if ( continuousTimer >= CONTINUOUS_TIME )
                {

                    continuousNum = 0;
                    continuousTimer = 0f;
                }
            }
        }


        public void Initialize( string _sessionCharacterName, string _sessionCharacterUuid, bool _blockUser )
        {
            sessionCharacterName = _sessionCharacterName;
            sessionCharacterUuid = _sessionCharacterUuid;

            if ( HCharaName != null )
            {
                HCharaName.text = _sessionCharacterName;
            }
            if ( HCharaUuid != null )
            {
                HCharaUuid.text = _sessionCharacterUuid;
            }

            //ブロックされているとき
            if ( _blockUser )
            {
                // The block is set before the list load, so IsAllowed fails below and a blocked
                // conversation is never fetched.
                SetBlockUser( DMSwitch.DM_NOTICE_TEXT_BLOCKED );
            }

            if ( IsAllowed() )
            {
                SetList( true );
            }

        }



        private void SetList( bool is_create = false )
        {

            // Messages arrive in a callback; a null list logs an error and leaves the grid
            // unchanged.
            SingletonMonoBehaviour<DirectMessage>.Instance.MessageList( sessionCharacterUuid, ( DirectMessageListDat _dat ) =>
            {
                DirectMessageInfo[] dmList = _dat.directMassageList;
                {

                    if ( dmList != null )
                    {
                        List<DirectMessageGridScrollData> _data = new List<DirectMessageGridScrollData>();
                        List<int> nonReadDmIdList = new List<int>();

                        foreach ( DirectMessageInfo _elem in dmList )
                        {

                            DirectMessageGridScrollData tempdata = new DirectMessageGridScrollData();

                            tempdata.id = GetNodeID();
                            tempdata.sessionCharacterName = sessionCharacterName;
                            tempdata.sessionCharacterUuid = sessionCharacterUuid;
                            tempdata.dmInfo = _elem;
                            // Each row carries OnUpdateList as its delete callback, and that
                            // reload is skipped while blocked.
                            tempdata.deleteCallback = OnUpdateList;
                            _data.Add( tempdata );

                            // Unread means sent by the partner and still in DM_STATUS_USUAL; the
                            // player's own messages are never added.
                            if ( _elem.isMyMessage == false && _elem.status == DMSwitch.DM_STATUS_USUAL )
                            {
                                nonReadDmIdList.Add( _elem.dataDirectMessageId );
                            }
                        }

                        // The grid position is the unread count minus one, or 0 when nothing is
                        // unread; for example, 3 unread give 2.
                        int specifiedPosition = nonReadDmIdList.Count > 0 ? nonReadDmIdList.Count - 1 : 0;

                        // リストを作る場合
                        if ( is_create )
                        {
                            gridScrollView.Initialize( _data, specifiedPosition, GridScrollView<DirectMessageGridScrollCell, DirectMessageGridScrollData>.SpecifiedPositionType.FIT );
                        }
                        // リスト更新する場合
                        else
                        {
                            gridScrollView.ResetListView( _data, specifiedPosition, GridScrollView<DirectMessageGridScrollCell, DirectMessageGridScrollData>.SpecifiedPositionType.FIT );
                        }

                        // Read is requested after the grid is filled, so rows still show the
                        // statuses from this reply.
                        ReadMessage( sessionCharacterUuid, nonReadDmIdList.ToArray() );
                    }
                    else
                    {
                        Debug.LogError( "PopupDirectMessage.CreateList faild to create list bacause dmList == null" );
                    }

                }
            }
                                               );


        }


        private void ReadMessage( string characterUuid, int[] messageIds )
        {

            // An empty id list sends no request, and the reply of Read is ignored.
            if ( messageIds != null && 0 < messageIds.Length )
            {
                SingletonMonoBehaviour<DirectMessage>.Instance.Read( characterUuid, messageIds, ( DirectMessageReadDat _dat ) =>
                {
                    return;
                }
                                                             );
            }
        }




        public void OnSend()
        {
            // Checks run in order: block, rate limit, then text; a rate-limit refusal shows its
            // error and leaves the input untouched.
            if ( IsAllowed() == false ) return;

            if ( IsContinuous() )
            {
                DMSwitch.ErrorSet( DMSwitch.ERROR_DM_CONTINUOUS_INPUT );
                return;
            }

            // A missing input field gives an empty string, which CheckMessage rejects as empty.
            string _text = DMSwitch.AdjustInputTextWithPC( (ifMessage != null) ? ifMessage.text : "" );


            int _dmerr = DMSwitch.CheckMessage( _text );

            if ( _dmerr == DMSwitch.ERROR_DM_NONE )
            {
                // The send counter moves only when the reply arrives, while the field is cleared
                // right after the request; repeat taps in between are limited only by the button's
                // 0.5 s restriction.
                SingletonMonoBehaviour<DirectMessage>.Instance.Send( sessionCharacterUuid, _text, ( DirectMessageSendDat _dat ) =>
                {
                    SetList( false );
                    AddInputCount();
                }
                                                             );

                if ( ifMessage != null )
                {
                    ifMessage.text = "";
                }
            }
            else
            {
                DMSwitch.ErrorSet( _dmerr );
                // The rejected text is written to the log in full.
                Debug.LogError( "PopupDirectMessage.OnSend the Inappropriate message. message=" + _text );
            }



        }

        public void OnDeleteAll()
        {
            if ( IsAllowed() == false ) return;

            {
                // A confirm dialog opens first, and nothing is deleted unless its OK action runs.
                Common2ButtonPopup popup = PopupManager.Instance.OpenPopup( "Prefab/Menu/_Main/PopupCommon_2Button" ) as Common2ButtonPopup;

                popup.Initialize( Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_popupdirectmessage_1_1" )
                                  , Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_popupdirectmessage_1_2" )
                                  , new Common2ButtonPopup.Param(
                                      Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText( "text_system_common_button_ok" )
                                      , () =>
                                  {
                                      // After the server reply the list reloads and a second popup
                                      // reports the deletion.
                                      SingletonMonoBehaviour<DirectMessage>.Instance.DeleteAll( sessionCharacterUuid, ( DirectMessageDeleteDat _dat ) =>
                                      {
                                          SetList( false );

                                          PopupCommonOk popup2 = PopupManager.Instance.OpenPopup( "Prefab/Menu/_Main/PopupCommon_ok" ) as PopupCommonOk;

                                          popup2.Initialize( Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_popupdirectmessage_2_1" )
                                                             , Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_popupdirectmessage_2_2" ) );

                                      }
                                                                                 );
                                  }
                                      , true
                                      , ""
                                      )
                                  , null
                                  , 1000
                                  );
            }
        }



        public void OnUpdateList()
        {
            if ( IsAllowed() == false ) return;

            SetList();

        }



        /////////////////////////////
        /// ブロック
        ////////////////////////////


        private void CancelBlockUser() {

            if(notification != null) {
                notification.SetActive( false );
            }

            // プレイスホルダーのテキストカラー初期化
            if(ifPlaceholder != null) {
                ifPlaceholder.text = defaultPlaceholderString;
                ifPlaceholder.color = defaultPlaceholderColor;
            }
            // インプットフィールド使えるようにする
            if ( ifMessage != null ) {
                ifMessage.enabled = true;
            }
            // 閉じるボタン以外のインタラクト有効
            DMSwitch.SetInteractable(uicol, true);
            blockUser = false;
        }

        /// <summary>
        /// Locks the popup: the banner and placeholder show noticeString, the placeholder turns red
        /// and the input field component is disabled. Every button except close loses
        /// interactivity, and blockUser makes IsAllowed fail for send, delete-all and refresh.
        /// </summary>
        private void SetBlockUser(string noticeString) {

            if (notification != null) {
                // メッセージをセット
                if (noticeText != null) {
                    noticeText.text = noticeString;
                }
                // ブロック通知の表示
                notification.SetActive( true );
            }

            // プレイスホルダーのテキとカラー変更
            if ( ifPlaceholder != null ) {
                ifPlaceholder.text = noticeString;
                ifPlaceholder.color = Color.red;
            }

            // インプットフィールドを使えなくする
            if ( ifMessage != null ) {
                ifMessage.enabled = false;
            }

            // 閉じるボタン以外のインタラクト無効
            DMSwitch.SetInteractable(uicol, false);
            blockUser = true;
        }




        private bool IsAllowed()
        {
            // Only the block flag decides here; the rate limit is checked separately in OnSend.
            if ( blockUser ) return false;

            return true;
        }

        private int GetNodeID()
        {
            return ++idCnt_;
        }


        private void AddInputCount()
        {

            inputCount++;
            continuousNum++;
        }

        private bool IsContinuous()
        {

            // For example, continuousNum 2 allows one more send, while 3 or more blocks sending
            // until Update clears the count.
            if ( continuousNum < CONTINUOUS_MAX )
            {
                return false;
            }

            return true;
        }




        public static void Open(string _sessionCharacterName, string _sessionCharacterUuid, bool _blockUser)
        {
            // The popup is opened by the key "DmMessage"; a failed cast skips Initialize.
            PopupDirectMessage popup = PopupManager.Instance.OpenPopup("DmMessage") as PopupDirectMessage;
            if (popup)
            {
                popup.Initialize(_sessionCharacterName, _sessionCharacterUuid, _blockUser);
            }
        }


    }

}
