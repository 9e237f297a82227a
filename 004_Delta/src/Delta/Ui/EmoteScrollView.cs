/*
 * Emote grid view that owns the data list, sorts it and relays cell clicks and bookmark toggles to
 * the outer callbacks. Sorting puts bookmarked emotes first and, while the user is seated, pushes
 * emotes that cannot be used on a chair to the end. Update re-sorts and redraws when the seated
 * state flips, and restarts the list layout when the first camera's size changes.
 */
using System.Collections.Generic;
using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.EventSystems;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.GameMenu;




namespace Delta.Ui
{
    public class EmoteScrollView : GridScrollView<EmoteScrollCell, EmoteScrollData>
	{
        List<EmoteScrollData> mDatas = new List<EmoteScrollData>();
        public delegate void OnClickEvent(EmoteScrollData data);
        public delegate bool OnBookmarkEvent(bool isBookmark, EmoteScrollData data);
        // コールバック用メンバ変数
        public OnClickEvent OnIconClickFunc { get; set; }

        public OnBookmarkEvent OnBookmarkFunc { get; set; }
        /// <summary>
        /// Added to SortNo, so bookmarked entries sort ahead of all others, as long as SortNo
        /// values stay well under these weights.
        /// </summary>
        const int BOOKMARK_WEIGHT = -10000;
        /// <summary>
        /// Only added while seated. It is larger than the bookmark weight, so even a bookmarked
        /// emote that cannot be used on a chair sorts after chair-usable ones.
        /// </summary>
        const int ONCHAIR_WEIGHT = 20000;
		Vector2 prevSize_;
		private void Update()
		{
			if (MoveManager.Instance == null)
			{
				return;
			}
			if (mDatas == null)
			{
				return;
			}
			// isonce holds the last seated state seen, so the sort and redraw run once per change,
			// not every frame.
			if (MoveManager.Instance.OnChair && !isonce)
			{
				isonce = true;
				mDatas.Sort(Compare);
				ResetListView(mDatas, 0, SpecifiedPositionType.TOP);
			}
			else if (!MoveManager.Instance.OnChair && isonce)
			{
				isonce = false;
				mDatas.Sort(Compare);
				ResetListView(mDatas, 0, SpecifiedPositionType.TOP);
			}


			// Uses the first entry of Camera.allCameras as the screen reference; any size change
			// starts ResetListEnumerator again.
			var newsize = new Vector2(Camera.allCameras[0].scaledPixelWidth, Camera.allCameras[0].scaledPixelHeight);
			if(newsize != prevSize_)
			{
				prevSize_ = newsize;
				StartCoroutine(ResetListEnumerator());
			}
		}

		/// <summary>
		/// Hooks every entry's callbacks to this view, then sorts without redrawing, since
		/// base.Initialize builds the view from the sorted list right after.
		/// </summary>
		public override void Initialize(List<EmoteScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
        {
            mDatas = _dataList;

            foreach (var data in mDatas)
            {
                data.BookmerkEvent = OnBookmark;
                data.ClickEvent = OnIconClick;
            }
            //データを'SortNo'で昇順ソート
            Sort(-1, false);

            base.Initialize(mDatas, _selectIndex, _spType);
        }

        /// <summary>
        /// A zero component keeps the current size: with mCellSize (100,100), passing (0,120) gives
        /// (100,120).
        /// </summary>
        public void ReCellSizeSet(Vector2 _cell)
        {
            float w, h;
            w = _cell.x != 0 ? _cell.x : mCellSize.x;
            h = _cell.y != 0 ? _cell.y : mCellSize.y;
            mCellSize = new Vector2(w, h);
            ResetListView(mDatas);
            ResetListSize();
        }

        /// <summary>
        /// キャンバスのイベントシステムにあるスクロールイベントをこのスクロールに流し込む
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            mScrollRect?.OnScroll(eventData);
        }

        /// <summary>
        /// お気に入り切り替えボタンクリック時のコールバック
        /// </summary>
        private bool OnBookmark(int index, EmoteScrollData data)
        {
            // With no outer handler, true is returned, so the cell keeps its toggle as clicked.
            if (OnBookmarkFunc == null)
            {
                return true;
            }

            // The outer handler is asked about the opposite of the stored state, not the toggle's
            // value.
            var check = !data.mIsBookmark;

            var isOk = OnBookmarkFunc.Invoke(check, data);

            if (isOk)
            {
                Sound.IWAudioManager.Instance.PlaySound("se_common_ok");
                data.mIsBookmark = check;
                // The bookmark weight changes this entry's place, so the list is sorted again and
                // redrawn from the top.
                Sort(index);

                // The main menu's emote shortcuts are refreshed only when that menu exists.
                if (Delta.Ui.GameMenu.MainMenu.HasInstance)
                {
                    Ui.GameMenu.MainMenu.Instance.Emote.ShortcutUpdate();
                }

                return false;
            }
            else
            {
                return data.mIsBookmark;
            }
        }







        // 以下、コールバック

        /// <summary>
        /// アイコンクリック時のコールバック
        /// </summary>
        private void OnIconClick(int index, EmoteScrollData data)
        {
            OnIconClickFunc?.Invoke(data);
        }

        //========================================================================
        #region ユーティリティ

		bool isonce = false;
        /// <summary>
        /// ソート実行
        /// </summary>
        public void Sort(int index = -1, bool isViewUpdate = true)
        {
            mDatas.Sort(Compare);

            if (isViewUpdate)
            {
                ResetListView(mDatas, 0, SpecifiedPositionType.TOP);
            }
        }

		/// <summary>
		/// リストをソートする関数
		/// </summary>
		private static int Compare(EmoteScrollData a, EmoteScrollData b)
		{
			var wa = a.mMaster.SortNo;
			var wb = b.mMaster.SortNo;
			if (a.mIsBookmark)
				wa += BOOKMARK_WEIGHT;
			if (b.mIsBookmark)
				wb += BOOKMARK_WEIGHT;

			if(MoveManager.Instance && MoveManager.Instance.OnChair)
			{
				if (!a.mMaster.isOnChair)
					wa += ONCHAIR_WEIGHT;
				if (!b.mMaster.isOnChair)
					wb += ONCHAIR_WEIGHT;
            }

			return wa.CompareTo(wb);
		}
		#endregion
    }
}
