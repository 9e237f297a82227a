/*
 * Shows a popup that fetches the room list from the server once its open animation ends, and fills
 * a grid scroll with one entry per returned room. Initialize must run first: it clears the grid,
 * caps thumbnail requests at four and registers the after-open handler. The grid is cleared again
 * before each fetch and whenever the popup is disabled, so every opening starts from an empty
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using NORMEREL.ReuseScroll;
using Delta.Core.Utility;
using Delta.Network.Thumbnail;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class PopupAreaListView : PopupBase
    {
        [SerializeField] private RoomGridScrollView gridScroll;
        private GridScrollView<NodeRoom, NodeRoomGridScrollData>.SpecifiedPositionType specifiedType;


        public void Initialize()
        {
            gridScroll.Clear();
            ThumbnailManager.Instance.SetRequestMax(4);

            afterOpenAnimationCallback = OnAfterOpenAnimation;
        }
        private void ListReset()
        {
            gridScroll.Clear();
        }

        private void OnAfterOpenAnimation()
        {
            ListReset();

            var requestDevice = SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice;
            // The request payload is built from the device type that DeviceTypeManager reports,
            // passed as its integer value.
            var requestData = RoomListContainer.GetRequestData((int)requestDevice);
            SingletonMonoBehaviour<WebRequestManager>.Instance
            .StartRequest(
            "room/list", WebRequestManager.ReceiveType.Json, requestData,
            async () =>
                {
                    // Entries get ids in server order starting at 0, so three rooms get ids 0, 1
                    // and 2.
                    var list = new List<NodeRoomGridScrollData>();
                    uint id = 0;

                    var response = RoomListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    if (response.__bas.result == "OK")
                    {
                        // A result other than "OK" or an empty room list leaves the grid as
                        // ListReset left it, because the grid is only initialized here.
                        if(response.__dat.worldRoomList.Length > 0)
                        { 
                            foreach (var roomInfo in response.__dat.worldRoomList)
                            {
                                var data = new NodeRoomGridScrollData();
                                data.RoomInfo = roomInfo;

                                data.id = id++;
                                data.mSelectCellDlg = OnClickNode;
                                list.Add(data);

                            }
                            // The grid starts at index 0.
                            gridScroll.Initialize(list, 0, specifiedType);
                        }
                    }
                });
               
        }

        public void Cancel()
        {
            IWAudioManager.Instance.PlaySound("se_common_cancel");

            Close();
        }
        public void OnClickNode(int _index, NodeRoomGridScrollData data)
        {

        }
        private void OnDisable()
        {
            ListReset();
        }
    }
}
