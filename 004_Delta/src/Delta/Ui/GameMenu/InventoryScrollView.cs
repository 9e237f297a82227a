/*
 * Grid view of inventory entries that also remembers every entry by mstid, so the list can be
 * rebuilt in key order.
 */
using Delta.Network.Container;
using NORMEREL.ReuseScroll;
using System.Collections.Generic;

namespace Delta.Ui.GameMenu
{
    public class InventoryScrollView : GridScrollView<InventoryScrollCell, InventoryScrollData>
    {
        /// <summary>
        /// ソートを利用するための管理用ディクショナリ
        /// </summary>
        private Dictionary<uint, InventoryScrollData> mDataDic = new Dictionary<uint, InventoryScrollData>();
        /// <summary>
        /// Each entry's mstid becomes a key via Dictionary.Add, which throws on a repeated key;
        /// mstids must therefore be unique, and Clear must run before a second Initialize.
        /// </summary>
        public override void Initialize(List<InventoryScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
        {
            foreach (var item in _dataList)
            {
                this.mDataDic.Add(item.mstid, item);
            }

            base.Initialize(_dataList, _selectIndex, _spType);
        }
        /// <summary>
        /// Rebuilds the list from the dictionary keys sorted with SortAlgolithms.Ascending and
        /// scrolls to the top. The order depends only on mstid, so used entries are placed by their
        /// offset id.
        /// </summary>
        public void AscendingReset()
        {
            var uintList = new List<uint>(mDataDic.Keys);
            uintList.Sort(SortAlgolithms.Ascending);

            int length = uintList.Count;

            var newDataList = new List<InventoryScrollData>();

            for (int i = 0; i < length; i++)
            {
                newDataList.Add(mDataDic[uintList[i]]);
            }
            this.ResetListView(newDataList, 0, SpecifiedPositionType.TOP);
        }
        /// <summary>
        /// Same as AscendingReset but sorted with SortAlgolithms.Descending.
        /// </summary>
        public void DescendingReset()
        {
            var uintList = new List<uint>(mDataDic.Keys);
            uintList.Sort(SortAlgolithms.Descending);

            int length = uintList.Count;

            var newDataList = new List<InventoryScrollData>();

            for (int i = 0; i < length; i++)
            {
                newDataList.Add(mDataDic[uintList[i]]);
            }
            this.ResetListView(newDataList, 0, SpecifiedPositionType.TOP);
        }
        public void Clear()
        {
            this.mDataDic.Clear();
            this.ClearListView();
        }
    }
}
