/*
 * Keeps a grid inside a Unity ScrollRect virtual: it only instantiates cells that overlap the
 * viewport plus one extra step, and it reuses them as the content scrolls. Initialize measures the
 * step size (cell plus spacing) and the viewport, and must run before the other public methods.
 * InitializeListView then builds a CellInfo per data item holding its precomputed position and
 * edges, sizes the content, applies any requested scroll and creates the pooled cells. On each
 * scroll event, onScrollValueChanged compares the content offset with mPrevScrollPosition. It
 * moves whole rows of cells from one end of mCellList to the other and rebinds them to new
 * indices. When both axes are enabled, horizontal takes precedence everywhere.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NORMEREL.ReuseScroll
{
	/// <summary>
	/// NORMEREL.ReuseScroll.GridScrollView<Cell, CellData> => class GridScrollView: MonoBehaviourを参照してください。
	/// </summary>
	public abstract class GridScrollView<Cell, CellData> : MonoBehaviour where Cell : GridScrollCell<CellData> where CellData : GridScrollData
	{
		/// <summary>
		/// Sentinel returned for an out-of-range index; the two normalized-position helpers read it
		/// as "use the last item's edge".
		/// </summary>
		protected const float NONE_VALUE = -1;

		/// <summary>
		/// FIT scrolls only when the cell is not fully shown, TOP puts the cell's leading edge at
		/// the view start, and LAST puts its trailing edge at the view end.
		/// </summary>
		public enum SpecifiedPositionType
		{
			FIT,
			TOP,
			LAST,
			AUTO	// no scroll of its own: the list stays where it is
		}

		[SerializeField]
		private GameObject mBasePrefab;

		/// <summary>
		/// Cell component of the prefab; createCellInfo reads its pivot to offset every cell
		/// position.
		/// </summary>
		private Cell mBaseCellClass = null;

		[SerializeField]
		protected ScrollRect mScrollRect;

		[SerializeField]
		protected RectOffset mPadding;

		[SerializeField]
		protected Vector2 mSpacing = Vector2.zero;

		[SerializeField]
		protected Vector2 mCellSize = Vector2.zero;

		/// <summary>
		/// Cells per row when vertical, or per column when horizontal; it is used as a divisor, so
		/// it must be at least 1.
		/// </summary>
		[SerializeField]
		protected int mFixedCount = 1;

		protected Vector2 mShiftSize = Vector2.zero;

		protected float mViewRectWidth;

		protected float mViewRectHeight;

		/// <summary>
		/// Scrollable distance (content length minus view length), used as the divisor for
		/// normalized scroll positions.
		/// </summary>
		private float mBetweenSize;

		protected int mCellInfoNum = 0;

		/// <summary>
		/// Zero-based index of the last row or column, e.g. 10 items with mFixedCount 3 gives
		/// (10-1)/3 = 3, i.e. four rows.
		/// </summary>
		protected int mScrollCellLength = 0;

		/// <summary>
		/// Leading edge of the top cell when cells were last arranged; scroll movement is measured
		/// from here.
		/// </summary>
		protected float mPrevScrollPosition = 0.0f;

		protected int mCurrentTopIndex = 0;

		/// <summary>
		/// Cell count of the pool's trailing row, kept in 1..mFixedCount; backward scrolling uses
		/// it to skip indices already pooled.
		/// </summary>
		protected int mCurrentLastColumnNum = 0;

		private RectTransform viewRectTransform;

		protected List<Cell> mCellList = new List<Cell>();

		protected List<CellInfo> mCellInfoList = new List<CellInfo>();

		protected class CellInfo
		{
			public int index;
			public CellData data;

			/// <summary>
			/// Local position given to the cell; topPosition and lastPosition are its leading and
			/// trailing edges measured from the content start along the scroll axis.
			/// </summary>
			public Vector2 position;

			public float topPosition;
			public float lastPosition;
		}

		private void OnValidate()
		{
			if (mScrollRect == null)
			{
				mScrollRect = GetComponent<ScrollRect>();
			}
		}

		private void Awake()
		{
			if (mBasePrefab == null)
			{
				Debug.LogError("NORMEREL.ReuseScroll.GridScrollView: mBasePrefab is Null. Disables the GridScrollView component.");
				enabled = false;
				return;
			}

			mBaseCellClass = mBasePrefab.GetComponent<Cell>();

			// Every scroll event drives cell recycling.
			mScrollRect.onValueChanged.AddListener(onScrollValueChanged);
		}

		private void InitializeListView(List<CellData> _dataList, int _selectIndex, SpecifiedPositionType _spType)
		{
			mCellInfoNum = _dataList.Count;
			// In C#, integer division truncates toward zero, so an empty list also yields 0 here.
			mScrollCellLength = ((mCellInfoNum - 1) / mFixedCount);

			// Destroy is deferred to the end of the frame, so the cells created below in the same
			// call are not affected.
			foreach (Transform i in mScrollRect.content)
			{
				Destroy(i.gameObject);
			}

			mCellInfoList.Clear();

			for (int s = 0; s < mCellInfoNum; ++s)
			{
				mCellInfoList.Add(createCellInfo(s, _dataList[s]));
			}

			float size = 0;

			if (mScrollRect.horizontal)
			{
				// Content length is padding + last row index * step + cell size, e.g. 10 + 3*110 +
				// 100 = 440; with a 300 view mBetweenSize becomes 140.
				size = gridCalc(mScrollCellLength, mPadding.left + mPadding.right, mShiftSize.x, mCellSize.x);
				mScrollRect.content.sizeDelta = new Vector2(size, mScrollRect.content.sizeDelta.y);
				mBetweenSize = size - mViewRectWidth;
			}
			else if (mScrollRect.vertical)
			{
				size = gridCalc(mScrollCellLength, mPadding.top + mPadding.bottom, mShiftSize.y, mCellSize.y);
				mScrollRect.content.sizeDelta = new Vector2(mScrollRect.content.sizeDelta.x, size);
				mBetweenSize = size - mViewRectHeight;
			}

			if (_selectIndex != -1)
			{
				switch (_spType)
				{
					case SpecifiedPositionType.FIT: FitRangeScroll(_selectIndex); break;
					case SpecifiedPositionType.TOP: RangeTopScroll(_selectIndex); break;
					case SpecifiedPositionType.LAST: RangeLastScroll(_selectIndex); break;
				}
			}

			// If the view would run past the content end, for example after items were removed,
			// the content is pinned so that its end meets the view end; horizontal offsets are
			// negative.
			if (mScrollRect.horizontal)
			{
				if ((size > mViewRectWidth) && (topPosition() + mViewRectWidth > size))
				{
					mScrollRect.content.anchoredPosition = new Vector2(-(size - mViewRectWidth), mScrollRect.content.anchoredPosition.y);
				}
			}
			else if (mScrollRect.vertical)
			{
				if ((size > mViewRectHeight) && (topPosition() + mViewRectHeight > size))
				{
					mScrollRect.content.anchoredPosition = new Vector2(mScrollRect.content.anchoredPosition.x, size - mViewRectHeight);
				}
			}

			createCells();

			// Baseline for the next scroll delta; it is NONE_VALUE when the list is empty.
			mPrevScrollPosition = getCellTopPosition(mCurrentTopIndex);
		}

		private CellInfo createCellInfo(int _index, CellData _data)
		{
			CellInfo i = new CellInfo()
			{
				index = _index,
				data = _data,
			};

			Vector2 pivot = mBaseCellClass.rectTransform.pivot;
			// Offsetting by size*pivot makes the cell rect start exactly at padding + n*step,
			// whatever the prefab's pivot.
			Vector2 anchorConstant = mCellSize * pivot;
			Rect rect = new Rect(-anchorConstant, mCellSize);
			Vector2 ansVec = Vector2.zero;

			if (mScrollRect.horizontal)
			{
				ansVec.x = gridCalc(_index / mFixedCount, mPadding.left, mShiftSize.x, anchorConstant.x);
				ansVec.y = -gridCalc(_index % mFixedCount, mPadding.top, mShiftSize.y, anchorConstant.y);

				i.topPosition = (ansVec.x + rect.xMin);
				i.lastPosition = (ansVec.x + rect.xMax);
			}
			else if (mScrollRect.vertical)
			{
				ansVec.x = gridCalc(_index % mFixedCount, mPadding.left, mShiftSize.x, anchorConstant.x);
				ansVec.y = -gridCalc(_index / mFixedCount, mPadding.top, mShiftSize.y, anchorConstant.y);

				// Example (vertical, pivot 0.5, cell 100, step 110, padding 5): index 7 of 3 per
				// row sits in row 2, so y = -(5+220+50) = -275, which gives topPosition 225 and
				// lastPosition 325.
				i.topPosition = -(ansVec.y - rect.yMin);
				i.lastPosition = -(ansVec.y - rect.yMax);
			}

			i.position = ansVec;

			return i;
		}

		private void createCells()
		{
			float t = topPosition();
			float l = lastPosition();

			if (mScrollRect.horizontal)
			{
				// Extending the range by one step pools an extra row, so recycling never shows a
				// gap.
				l += mShiftSize.x;
			}
			else if (mScrollRect.vertical)
			{
				l += mShiftSize.y;
			}

			bool create = false;

			for (int i = 0; i < mCellInfoNum; ++i)
			{
				CellInfo info = mCellInfoList[i];

				// Infos are in index order, so the first overlap found becomes mCurrentTopIndex.
				if ((info.lastPosition >= t) && (info.topPosition <= l))
				{
					if (!create)
					{
						mCurrentTopIndex = i;
						create = true;
					}

					addCell(info);
				}
			}

			mCurrentLastColumnNum = mCellList.Count % mFixedCount;

			if (mCurrentLastColumnNum == 0)
			{
				mCurrentLastColumnNum = mFixedCount;
			}
			else if (mCurrentTopIndex > 0)
			{
				// If the trailing row is partial, the pool is padded to whole rows with the
				// indices just before the top. For example, overlapping cells 3..9 (7 cells, 3 per
				// row) prepend indices 2 and 1, while mCurrentTopIndex stays 3.
				int num = mFixedCount - mCurrentLastColumnNum;

				for (int n = 1; n <= num; ++n)
				{
					int newIndex = mCurrentTopIndex - n;
					CellInfo info = mCellInfoList[newIndex];

					addInsertCell(info);
				}
			}
		}

		private Cell _createCell(CellInfo _info)
		{
			// Returns null when the prefab has no Cell component.
			Cell pre = Instantiate(mBasePrefab, mScrollRect.content).GetComponent<Cell>();

			if (pre == null)
			{
				Debug.LogErrorFormat("NORMEREL.ReuseScroll.GridScrollView: Cell is not AddComponent.");
				return default;
			}

			RectTransform rects = pre.GetComponent<RectTransform>();
			// Forces every cell to mCellSize, whatever size the prefab has.
			rects.sizeDelta = mCellSize;

			updateCell(pre, _info);

			return pre;
		}

		private void addCell(CellInfo _info)
		{
			Cell pre = _createCell(_info);

			mCellList.Add(pre);
		}

		private void addInsertCell(CellInfo _info)
		{
			Cell pre = _createCell(_info);

			mCellList.Insert(0, pre);
		}

		/// <summary>
		/// Used both for new cells and for recycled ones, moving the cell and rebinding its data.
		/// </summary>
		private void updateCell(Cell _cell, CellInfo _info)
		{
			_cell.position = _info.position;

			_cell.UpdateData(_info.index, _info.data);
		}

		private float gridCalc(int _siftCount, float _padding, float _shiftSize, float _offset)
		{
			return _padding + (_siftCount * _shiftSize) + _offset;
		}

		private void onScrollValueChanged(Vector2 _vec)
		{
			// With no items, the code below would index an empty info list.
			if (mCellInfoNum == 0)
			{
				return;
			}

			float shiftSize = 0;
			float padding = 0;

			if (mScrollRect.horizontal)
			{
				shiftSize = mShiftSize.x;
				padding = mPadding.left;
			}
			else if (mScrollRect.vertical)
			{
				shiftSize = mShiftSize.y;
				// In vertical mode the cell topPosition already includes the top padding, so no
				// further offset is applied here.
				padding = 0;
			}

			float vec = topPosition() - mPrevScrollPosition;

			// Forward scrolling starts only after more than one whole step past the baseline. For
			// example, 250 past with a step of 110 recycles 2 rows, which is 6 cells when there
			// are 3 per row.
			if (vec > shiftSize)
			{
				int shiftCount = ((int)(vec / shiftSize) * mFixedCount);
				int countNum = 0;
				int maxCount = mCellList.Count;

				for (int i = 1; i <= shiftCount; ++i)
				{
					// The front cell is moved to the back and given the next index after the
					// pool's last one; indices past the data end are skipped.
					int newIndex = (mCurrentTopIndex + (maxCount - 1)) + i;

					if (newIndex >= 0 && mCellInfoNum > newIndex)
					{
						Cell setCls = mCellList[0];

						mCellList.RemoveAt(0);
						mCellList.Add(setCls);

						updateCell(setCls, mCellInfoList[newIndex]);

						++countNum;
					}
				}

				if (countNum > 0)
				{
					mCurrentLastColumnNum = countNum % mFixedCount;

					if (mCurrentLastColumnNum == 0)
					{
						mCurrentLastColumnNum = mFixedCount;
					}

					// A partial advance near the end is rounded up to a whole row, e.g. countNum 4
					// with 3 per row gives 4 + 2 = 6.
					mCurrentTopIndex += countNum + (mFixedCount - mCurrentLastColumnNum);
					mPrevScrollPosition = mCellInfoList[mCurrentTopIndex].topPosition + padding;
				}
			}
			else if (vec < 0)
			{
				// Any backward move past the baseline exposes the previous row, hence the extra +1
				// row.
				int shiftCount = ((int)(-vec / shiftSize) + 1) * mFixedCount;
				int countNum = 0;
				int maxCount = mFixedCount - mCurrentLastColumnNum;
				int minCount = mCellList.Count - 1;

				// Starting after maxCount skips the earlier indices that createCells already
				// prepended.
				for (int i = maxCount + 1; i <= shiftCount; ++i)
				{
					int newIndex = mCurrentTopIndex - i;

					if (newIndex >= 0 && mCellInfoNum > newIndex)
					{
						Cell setCls = mCellList[minCount];

						mCellList.RemoveAt(minCount);
						mCellList.Insert(0, setCls);

						updateCell(setCls, mCellInfoList[newIndex]);

						++countNum;
					}
				}

				if (countNum > 0)
				{
					mCurrentLastColumnNum = mFixedCount;
					// Example: 3 per row, top 9, 50 units back: indices 8, 7 and 6 are recycled
					// and the top becomes 6.
					mCurrentTopIndex -= countNum + maxCount;
					mPrevScrollPosition = mCellInfoList[mCurrentTopIndex].topPosition + padding;
				}
			}
		}

		private float topPosition()
		{
			if (mScrollRect.horizontal)
			{
				// Horizontal content moves to negative x as it scrolls, so the sign is flipped to
				// get a positive offset.
				return -mScrollRect.content.anchoredPosition.x;
			}
			else if (mScrollRect.vertical)
			{
				return mScrollRect.content.anchoredPosition.y;
			}

			return 0;
		}

		private float lastPosition()
		{
			if (mScrollRect.horizontal)
			{
				return -mScrollRect.content.anchoredPosition.x + mViewRectWidth;
			}
			else if (mScrollRect.vertical)
			{
				return mScrollRect.content.anchoredPosition.y + mViewRectHeight;
			}

			return 0;
		}

		private void NormalizedPositionTop(float _top)
		{
			if (_top == NONE_VALUE && mCellInfoNum > 0)
			{
				_top = mCellInfoList[mCellInfoNum - 1].topPosition;
			}

			if (mScrollRect.horizontal)
			{
				mScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(_top / mBetweenSize);
			}
			else if (mScrollRect.vertical)
			{
				// ScrollRect's vertical normalized position is 1 at the top, hence 1 minus the
				// ratio, e.g. a top of 110 over a distance of 440 gives 0.75.
				mScrollRect.verticalNormalizedPosition = Mathf.Clamp01(1f - _top / mBetweenSize);
			}
		}

		private void horizontalNormalizedPositionLast(float _last)
		{
			if (_last == NONE_VALUE && mCellInfoNum > 0)
			{
				_last = mCellInfoList[mCellInfoNum - 1].lastPosition;
			}

			if (mScrollRect.horizontal)
			{
				// Aligns the trailing edge with the view end, so the offset is the edge minus the
				// view length; this is used for both axes.
				mScrollRect.horizontalNormalizedPosition = Mathf.Clamp01((_last - mViewRectWidth) / mBetweenSize);
			}
			else if (mScrollRect.vertical)
			{
				mScrollRect.verticalNormalizedPosition = Mathf.Clamp01(1f - (_last - mViewRectHeight) / mBetweenSize);
			}
		}

		protected float getCellTopPosition(int _index)
		{
			if (_index >= 0 && mCellInfoNum > _index)
			{
				return mCellInfoList[_index].topPosition;
			}

			return NONE_VALUE;
		}

		protected float getCellLastPsition(int _index)
		{
			if (_index >= 0 && mCellInfoNum > _index)
			{
				return mCellInfoList[_index].lastPosition;
			}

			return NONE_VALUE;
		}

		public virtual void Initialize(List<CellData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
		{
			mShiftSize.x = mCellSize.x + mSpacing.x;
			mShiftSize.y = mCellSize.y + mSpacing.y;

			// Viewport size is read from the ScrollRect's own RectTransform; an early return
			// leaves the list unbuilt.
			viewRectTransform = mScrollRect.GetComponent<RectTransform>();

			if (viewRectTransform != null)
			{
				mViewRectWidth = viewRectTransform.rect.width;
				mViewRectHeight = viewRectTransform.rect.height;
			}
			else
			{
				Debug.LogError("NORMEREL.ReuseScroll.GridScrollView: mScrollRect.content.GetComponent<RectTransform>() is Null.");
				return;
			}

			InitializeListView(_dataList, _selectIndex, _spType);
		}

		public virtual void RemoveIndex(int _removeIndex, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
		{
			if (_removeIndex >= 0 && mCellInfoNum > _removeIndex)
			{
				// Later items shift down one index; the whole view is rebuilt from the remaining
				// data, and an out-of-range index does nothing.
				mCellInfoList.Remove(mCellInfoList[_removeIndex]);
				mCellInfoNum = mCellInfoList.Count;

				List<CellData> _dataList = new List<CellData>();

				for (int i = 0; i < mCellInfoNum; ++i)
				{
					_dataList.Add(mCellInfoList[i].data);
				}

				ResetListView(_dataList, _selectIndex, _spType);
			}
		}

		/// <summary>
		/// リストビュー初期化処理
		/// </summary>
		/// <param name="_newList"></param>
		/// <param name="_selectIndex">データ全体の中での表示開始位置</param>
		/// <param name="_spType"></param>
		public void ResetListView(List<CellData> _newList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
		{
			foreach (Cell cell in mCellList)
			{
				if (cell != null)
				{
					Destroy(cell.gameObject);
				}
			}

			mCellList.Clear();

			// Relies on the step and view sizes set by an earlier Initialize.
			InitializeListView(_newList, _selectIndex, _spType);
		}

		public IEnumerator<string> ResetListEnumerator()
		{
			// When run by StartCoroutine, this single yield delays the resize by one frame, and
			// then index 0 is fitted into view.
			yield return null;
			ResetListSize(0);
		}

		/// <summary>
		/// スクロールビューのサイズが変更された時に呼ばれる
		/// </summary>
		/// <param name="_selectIndex"></param>
		/// <param name="_spType"></param>
		public void ResetListSize(int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
		{
			// Does nothing if Initialize never got a RectTransform.
			if (viewRectTransform == null)
			{
				return;
			}

			mViewRectWidth = viewRectTransform.rect.width;
			mViewRectHeight = viewRectTransform.rect.height;

			// Cell infos and content size are kept; only the viewport size, scroll range and
			// pooled cells are refreshed.
			foreach (Cell cell in mCellList)
			{
				Destroy(cell.gameObject);
			}

			mCellList.Clear();

			if (mScrollRect.horizontal)
			{
				mBetweenSize = mScrollRect.content.sizeDelta.x - mViewRectWidth;
			}
			else if (mScrollRect.vertical)
			{
				mBetweenSize = mScrollRect.content.sizeDelta.y - mViewRectHeight;
			}

			if (_selectIndex != -1)
			{
				switch (_spType)
				{
					case SpecifiedPositionType.FIT: FitRangeScroll(_selectIndex); break;
					case SpecifiedPositionType.TOP: RangeTopScroll(_selectIndex); break;
					case SpecifiedPositionType.LAST: RangeLastScroll(_selectIndex); break;
				}
			}

			createCells();

			mPrevScrollPosition = getCellTopPosition(mCurrentTopIndex);
		}

		/// <summary>
		/// リストビュー初期化処理
		/// </summary>
		public void ClearListView()
		{
			ResetListView(new List<CellData>());
		}

		public void FitRangeScroll(int _index)
		{
			float top = getCellTopPosition(_index);
			float last = getCellLastPsition(_index);

			// A cell cut off at the end is aligned to the view start, and one cut off at the start
			// is aligned to the view end; a fully visible cell causes no scroll.
			if (last > lastPosition())
			{
				NormalizedPositionTop(top);
			}
			else if (top < topPosition())
			{
				horizontalNormalizedPositionLast(last);
			}
		}

		public void RangeTopScroll(int _index)
		{
			float top = getCellTopPosition(_index);

			// An out-of-range index yields NONE_VALUE, which scrolls to the last item's leading
			// edge.
			NormalizedPositionTop(top);
		}

		public void RangeLastScroll(int _index)
		{
			float last = getCellLastPsition(_index);

			horizontalNormalizedPositionLast(last);
		}
	}
}
