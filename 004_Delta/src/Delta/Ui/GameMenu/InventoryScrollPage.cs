/*
 * Builds the inventory grid from InventoryManager's dictionary, which maps a master id to the
 * items owned. Each id with master content becomes up to two entries: one for items with useStatus
 * 0 and one for the rest. The list then goes to InventoryScrollView. Selecting an entry hands its
 * master id and item count to the detail page and opens it. An empty inventory opens the None page
 * instead.
 */
using Delta.Avatar.Inventory;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.Inventory;
using Delta.Network.Master;
using Delta.Network.Receiver;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Delta.Ui.GameMenu
{
    public class InventoryScrollPage : PageBase
    {
        /// <summary>
        /// Offset added to a used entry's mstid so it differs from the unused entry of the same
        /// master id; the scroll view keys its dictionary by mstid and would reject the duplicate.
        /// </summary>
        public const int INVENTORY_USED_INCREASE_ID = 10000000;

        [SerializeField]
        private Transform cellParent = null;

        [SerializeField]
        private InventoryScrollView scrollView = null;

        private IEnumerator OpenCroutine()
        {
            yield return StartCoroutine(SetScrollData());
        }

        /// <summary>
        /// スクロール内データの設置
        /// </summary>
        private IEnumerator SetScrollData()
        {
            Dictionary<int, List<InventoryContainer.ItemBase>> dic = InventoryManager.Instance.InventoryDicData;
            if (dic.Count > 0)
            {
                // Emptying the view first matters because InventoryScrollView.Initialize adds
                // every mstid to a dictionary, which throws on a key left over from a previous
                // build.
                this.Clear();

                List<InventoryScrollData> list_notUsed = new List<InventoryScrollData>();
                List<InventoryScrollData> list_used = new List<InventoryScrollData>();

                foreach (var keyValue in dic)
                {
                    var mst = Singleton<InventoryMasterManager>.Instance.GetItemCommonContent(keyValue.Key);
                    // Ids without master content produce no rows.
                    if (mst != null)
                    {
                        var scrollData_notUsed = new InventoryScrollData();
                        var scrollData_used = new InventoryScrollData();

                        scrollData_notUsed.SetData(mst);
                        scrollData_used.SetData(mst);

                        scrollData_notUsed.mstid = (uint)keyValue.Key;
                        scrollData_used.mstid = (uint)(INVENTORY_USED_INCREASE_ID + keyValue.Key);
                        scrollData_used.used = true;

                        // Example: key 42 with items of status 0, 0 and 2 yields an unused entry
                        // with mstid 42 and two items, and a used entry with mstid 10000042 and
                        // one item.
                        foreach (var item in keyValue.Value)
                        {
                            if (item.useStatus == 0)
                            {
                                scrollData_notUsed.selectFunc = OnSelected;
                                scrollData_notUsed.dataList.Add(item);
                            }
                            else
                            {
                                scrollData_used.selectFunc = OnSelected;
                                scrollData_used.dataList.Add(item);
                            }
                        }
                        // Entries that received no items are dropped, so an id whose items all
                        // have status 0 gives a single row.
                        if (scrollData_notUsed.dataList.Count > 0)
                        {
                            list_notUsed.Add(scrollData_notUsed);
                        }
                        if (scrollData_used.dataList.Count > 0)
                        {
                            list_used.Add(scrollData_used);
                        }
                    }
                }
                // Used entries come first in the grid, followed by the unused ones.
                list_used.AddRange(list_notUsed);
                this.scrollView.Initialize(list_used, -1, GridScrollView<InventoryScrollCell, InventoryScrollData>.SpecifiedPositionType.FIT);
            }
            else
            {
                this.BelongGroup.Open(InventoryPage.InventoryRightGroup.None.ToString());
            }
            yield return null;
        }
        private void OnSelected(InventoryScrollData data)
        {
            var detailGroupName = InventoryPage.InventoryRightGroup.Detail.ToString();
            // GetMstID strips the offset, so the detail page receives the plain master id; GetID
            // must run before Open because the detail page reads the id when it is entered.
            this.BelongGroup.GetPage<InventoryDetailPage>(detailGroupName).GetID(data.GetMstID(), data.dataList.Count);
            this.BelongGroup.Open(detailGroupName);
        }
        #region Operate

        private void Clear()
        {
            this.scrollView.Clear();
            ObjectManipulate.DeleteContent(this.cellParent);
        }
        #endregion
        #region PageEvent
        protected override IEnumerator EnterAction()
        {
            yield return StartCoroutine(OpenCroutine());
        }

        protected override IEnumerator LeaveAction()
        {
            Clear();
            bool isActive = this.gameObject.activeSelf;
            yield break;
        }
        #endregion
    }
}
