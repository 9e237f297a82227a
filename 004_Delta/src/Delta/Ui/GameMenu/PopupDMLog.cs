/*
 * Popup listing direct-message sessions. Open asks PopupManager for the "DMLoglist" popup and
 * calls Initialize, which requests the session list from the DirectMessage singleton and builds
 * the grid when the reply arrives. OnUpdateList, triggered by a DM_UPDATE_SESSION button, requests
 * the list again and refills the existing grid.
 */
using System.Collections.Generic;
using UnityEngine;
using NORMEREL.ReuseScroll;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class PopupDMLog : PopupBase
    {
        /// <summary>
        /// Grid assigned in the inspector and filled only from SetList's reply callback.
        /// </summary>
        [SerializeField]
        private DMLogGridScrollView gridScrollView;
        [SerializeField]
        private UiColliderDirectMessage[] uicol;


        /// <summary>
        /// Last row id handed out; it is never reset, so ids keep growing across refreshes and rows
        /// from different fills never share one.
        /// </summary>
        private int idCnt_ = 0;


        private void Awake()
        {
            DMSwitch.InitUICollider( uicol, transform );
        }

        public void Initialize()
        {
            SetList( true );
        }


        private void SetList( bool is_create = false )
        {

            // The list is built only in the reply callback, and a null sessionList logs an error
            // and leaves the grid as it was. is_create picks Initialize for the first fill and
            // ResetListView for later ones.
            SingletonMonoBehaviour<DirectMessage>.Instance.SessionList( ( DirectMessageUserListDat _dat ) =>
            {
                DirectMessageUserInfo[] sessionList = _dat.sessionList;
                {

                    if ( sessionList != null )
                    {
                        List<DMLogGridScrollData> _data = new List<DMLogGridScrollData>();

                        foreach ( DirectMessageUserInfo _elem in sessionList )
                        {

                            DMLogGridScrollData tempdata = new DMLogGridScrollData();

                            tempdata.id = GetNodeID();
                            tempdata.sessionInfo = _elem;
                            _data.Add( tempdata );

                        }

                        // リストを作る場合
                        if ( is_create )
                        {
                            gridScrollView.Initialize( _data, -1, GridScrollView<DMLogGridScrollCell, DMLogGridScrollData>.SpecifiedPositionType.FIT );
                        }
                        // リスト更新する場合
                        else
                        {
                            gridScrollView.ResetListView( _data, -1, GridScrollView<DMLogGridScrollCell, DMLogGridScrollData>.SpecifiedPositionType.FIT );
                        }

                    }
                    else
                    {
                        Debug.LogError( "PopupDMLog.CreateList faild to create list bacause sessionList == null" );
                    }

                }
            }
                                               );


        }


        public void OnUpdateList()
        {
            SetList();
        }


        private int GetNodeID()
        {
            return ++idCnt_;
        }


        public static void Open()
        {
            // The cast yields null if the opened popup is not a PopupDMLog, and then Initialize is
            // skipped.
            PopupDMLog popup = PopupManager.Instance.OpenPopup("DMLoglist") as PopupDMLog;
            if (popup)
            {
                popup.Initialize();
            }
        }

    }

}
