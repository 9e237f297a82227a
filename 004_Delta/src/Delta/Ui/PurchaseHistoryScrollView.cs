/*
 * Purchase history grid view. It sorts entries by SortNo, wires each cell's click to this view and
 * on to OnIconClickFunc, and draws the selection frame on whichever cell matches the stored
 * selectItem.
 */
using System.Collections.Generic;
using NORMEREL.ReuseScroll;
using UnityEngine.EventSystems;
using Delta.Ui.GameMenu;

namespace Delta.Ui
{
    public class PurchaseHistoryScrollView : GridScrollView<PurchaseHistoryScrollCell, PurchaseHistoryScrollData>
    {
        List<PurchaseHistoryScrollData> mDatas = new List<PurchaseHistoryScrollData>();

        public delegate void OnClickEvent(PurchaseHistoryScrollData data);
        public OnClickEvent OnIconClickFunc { get; set; }
        
        /// <summary>
        /// Sorts without redrawing before base.Initialize builds the view, then highlights the
        /// stored selection.
        /// </summary>
        public override void Initialize(List<PurchaseHistoryScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
        {
            mDatas = _dataList;

            foreach (var data in mDatas)
            {
                data.ClickEvent = OnIconClick;
            }
            //データを'SortNo'で昇順ソート
            Sort(-1, false);

            base.Initialize(mDatas, _selectIndex, _spType);
            ItemActiveSelect(GameMenu.MainMenu.Instance.purchaseHistory.selectItem);
        }
        
        /// <summary>
        /// キャンバスのイベントシステムにあるスクロールイベントをこのスクロールに流し込む
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            mScrollRect?.OnScroll(eventData);
        }

        // 以下、コールバック

        /// <summary>
        /// アイコンクリック時のコールバック
        /// </summary>
        private void OnIconClick(int index, PurchaseHistoryScrollData data)
        {
            // By now the cell has already changed selectItem, so this draws the frame for the new
            // selection, or no frame after a deselect.
            ItemActiveSelect(GameMenu.MainMenu.Instance.purchaseHistory.selectItem);
            OnIconClickFunc?.Invoke(data);
        }

        //========================================================================
        #region ユーティリティ
        
        /// <summary>
        /// ソート実行
        /// </summary>
        public void Sort(int index = -1, bool isViewUpdate = true)
        {
            mDatas.Sort(Compare);

            if (isViewUpdate)
            {
                // Unlike the emote view, the index is passed on to ResetListView.
                ResetListView(mDatas, index);
            }
        }

        /// <summary>
        /// リストをソートする関数
        /// </summary>
        private static int Compare(PurchaseHistoryScrollData a, PurchaseHistoryScrollData b)
        {
            var wa = a.mMaster.SortNo;
            var wb = b.mMaster.SortNo;
            return wa.CompareTo(wb);
        }

        public void ItemActiveReset()
        {
            // FindObjectsOfType returns every active cell of this type in the loaded scenes, not
            // only this view's.
            var historyitem = FindObjectsOfType< PurchaseHistoryScrollCell >();
            foreach (var item in historyitem)
            {
                if (item.IsFrameActive)
                {
                    item.IsFrameActive = false;
                }
            }
        }
        /// <summary>
        /// Clears all frames, then frames only the first cell whose SortNo equals id; -1 frames
        /// nothing unless an item has that SortNo.
        /// </summary>
        public void ItemActiveSelect(int id)
        {
            ItemActiveReset();
            var historyitem = FindObjectsOfType<PurchaseHistoryScrollCell>();
            foreach (var item in historyitem)
            {
                if(id == item.data.mMaster.SortNo)
                {
                    item.IsFrameActive = true;
                    return;
                }
            }
        }
        #endregion
    }

}
