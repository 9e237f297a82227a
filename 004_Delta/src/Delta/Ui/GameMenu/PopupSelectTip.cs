/*
 * Fetches the tip inventory from the server. In the response callback it shows a grid of tips
 * built from viewInfoDic, sorted by sortNo and then id. Each grid entry carries only its id, with
 * OnSelect as its selection handler.
 */
using System.Collections.Generic;
using Cinemachine;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Delta.Ui.Page;
using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
    public class PopupSelectTip : PopupBase
    {
        [SerializeField] private SelectTipGridScrollView listView;
        
        /// <summary>
        /// Sort keys for one tip: sortNo orders the list and id breaks ties.
        /// </summary>
        private struct SelectTipInfo
        {
            public int id;
            public int sortNo;
        }
        private List<SelectTipInfo> viewInfoDic = new List<SelectTipInfo>();
        
        public void Initialize()
        {
            // InitializeList is the success callback, so the list is built only after the response
            // arrives.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("tip/inventory_all",
                WebRequestManager.ReceiveType.Json, IncentoryTipAllContainer.GetRequestData(),
                InitializeList, null);
        }
        
        private void InitializeList()
        {
            InventoryTipAllResponse response = IncentoryTipAllContainer.GetResponse();
            
            SetupList();
        }
        
        private void SetupList()
        {
            viewInfoDic.Sort(TipSortAlgolithms);

            List<SelectTipGridScrollData> dataList = new List<SelectTipGridScrollData>();
            foreach (SelectTipInfo data in viewInfoDic)
            {
                SelectTipGridScrollData scrollData = new SelectTipGridScrollData();
                scrollData.id = data.id;
                scrollData.selectFunc = OnSelect;
                dataList.Add(scrollData);
            }

            listView.Initialize(dataList, -1, GridScrollView<SelectTipGridScrollCell, SelectTipGridScrollData>.SpecifiedPositionType.FIT);
        }
        
        /// <summary>
        /// Sorts ascending by sortNo, then by id. For example, (sortNo 2, id 7), (sortNo 1, id 9)
        /// and (sortNo 1, id 4) sort to id 4, id 9, id 7. While ids differ, the id tiebreak gives
        /// the same order on every run.
        /// </summary>
        private int TipSortAlgolithms(SelectTipInfo infoA, SelectTipInfo infoB)
        {
            int result = infoA.sortNo.CompareTo(infoB.sortNo);
            if (result == 0)
            {
                result = infoA.id.CompareTo(infoB.id);
            }
            return result;
        }

        private void OnSelect(int id)
        {
        }
    }

}
