/*
 * Runs a recycling list on a Unity ScrollRect, scrolling horizontally or vertically, where each
 * item has its own length along the scroll axis and every cell shares one fixed length across it.
 * Initialize reads the viewport size. InitializeListView then turns every data item into a
 * CellInfo holding start and end offsets from the content origin, sizes the content, applies an
 * optional initial scroll and instantiates prefab cells only for items that overlap the viewport.
 * As the user scrolls, onScrollValueChanged moves cells between the ends of mCellList, rebinds
 * them to other items and adds cells when more items come into view, keeping the front of
 * mCellList tied to mCurrentTopIndex. RemoveIndex, ResetListView and ClearListView destroy all
 * cells and rebuild the list from scratch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NORMEREL.ReuseScroll
{
    /// <summary>
    /// 可変長形式の縦スクロールビュー機能
    /// </summary>
    /// <typeparam name="Cell">継承実装するCell(Prefab)</typeparam>
    /// <typeparam name="CellData">継承実装するCellDataクラス</typeparam>
    public class VariableScrollView<
        Cell,
        CellData
    > : MonoBehaviour
        where Cell : VariableScrollCell<CellData>
        where CellData : VariableScrollData
    {
        /// <summary>
        /// Sentinel meaning "not set". Both the int index parameters, which default to -1, and
        /// float positions are compared against it, and the position getters return it for indices
        /// that are out of range.
        /// </summary>
        protected const float NONE_VALUE = -1;  // 未設定値

        /// <summary>
        /// Chooses how a selected item is brought into view when the list is built or rebuilt.
        /// FitRangeScroll, RangeTopScroll and RangeLastScroll implement the three cases.
        /// </summary>
        public enum SpecifiedPositionType
        {
            /// <summary>
            /// Scrolls only if the item is partly outside the viewport, then aligns whichever edge
            /// is needed.
            /// </summary>
            FIT     = 0,        // 画面にあうまでスクロール
            TOP     = 1,        // 先頭にスクロール
            LAST    = 2         // 末尾にスクロール
        }


        /// <summary>
        /// Template instantiated for every visible cell. Awake disables the component when this is
        /// unassigned.
        /// </summary>
        [SerializeField]
        private GameObject mBasePrefab = null;     //Inspecter未設定お知らせ用

        /// <summary>
        /// Cell component of the prefab. It is read only for its pivot when createCellInfo computes
        /// layout.
        /// </summary>
        private Cell mBaseCellClass;        //コンポネント取得用

        [SerializeField]
        private ScrollRect mScrollRect;
        /// <summary>
        /// Padding before the first and after the last item along the scroll axis. The leading
        /// cross-axis padding also places cells.
        /// </summary>
        [SerializeField]
        protected RectOffset mPadding;
        /// <summary>
        /// Gap between consecutive items. A list of n items adds (n - 1) gaps to the content
        /// length.
        /// </summary>
        [SerializeField]
        protected float mSpacing = 0;
        /// <summary>
        /// Cross-axis size applied to every cell: the height in a horizontal list, the width in a
        /// vertical one.
        /// </summary>
        [SerializeField]
        protected float mFixedCellSize = 0;

        // Scroll範囲情報
        protected float mViewRectWidth = 0;
        /// <summary>
        /// Viewport dimensions captured by Initialize. They bound the visible range and the scroll
        /// travel.
        /// </summary>
        protected float mViewRectHeight = 0;
        /// <summary>
        /// Scroll travel, which is content length minus viewport length along the scroll axis. It
        /// is the divisor that turns an offset into a normalized scroll position.
        /// </summary>
        private float mBetweenSize = 0;

        // 管理
        protected List<Cell> mCellList = new List<Cell>();                  // cell管理List
        /// <summary>
        /// One entry per data item, in data order, holding precomputed offsets. Cells exist only
        /// for a visible subset of these entries.
        /// </summary>
        protected List<CellInfo> mCellInfoList = new List<CellInfo>();      // cell情報List
        /// <summary>
        /// Count of data items, which is the number of entries in mCellInfoList, not the number of
        /// instantiated cells in mCellList.
        /// </summary>
        protected int mCellInfoNum = 0;                                     // 生成してるCell数

        /// <summary>
        /// Reference offset for onScrollValueChanged. The sign of the current offset minus this
        /// value picks the recycling direction.
        /// </summary>
        protected float mPrevScrollPosition = 0;                            // scroll値保存用

        /// <summary>
        /// Item index bound to mCellList[0], which is the first item overlapping the viewport.
        /// </summary>
        protected int mCurrentTopIndex = 0;                                 // 一番上に表示しているIndex


        /// <summary>
        /// エディタ動作保障処理(onValidateはエディタでのみ動作する) 
        /// </summary>
        void OnValidate()
        {
            // mScrollRect未設定の場合にはコンポネントから取得して設定（※編集用）
            if (mScrollRect == null)
            {
                // Fills the reference from a ScrollRect on the same GameObject so the field is not
                // left empty while editing.
                mScrollRect = GetComponent<ScrollRect>();
            }
        }


        /// <summary>
        /// Awake処理
        /// mBasePrefabからCell取得し、イベント設定を行う
        /// </summary>
        private void Awake()
        {
            // No cell can be created without a prefab, so the component disables itself and skips
            // the listener registration below.
            if (mBasePrefab == null)
            {
                Debug.LogError("NORMEREL.ReuseScroll.VariableScrollView: mBasePrefab is Null. Disables the VariableScrollView component.");
                this.enabled = false;
                return;
            }
            // 自由に命名したい為取り出しを行う
            mBaseCellClass = mBasePrefab.GetComponent<Cell>();              // #32: できなかったら死ぬんです

            // スクロールバーイベントセット
            mScrollRect.onValueChanged.AddListener(onScrollValueChanged);   // #32: できなかったら死ぬんです
        }


        /// <summary>
        /// ListView初期設定
        /// 表Cell生成と各種情報を初期設定
        /// </summary>
        /// <param name="_dataList">表示情報list</param>
        /// <param name="_selectIndex">初期スクロールする要素Index</param>
        /// <param name="_spType">スクロール位置調整</param>
        private void InitializeListView(
            List<CellData> _dataList,
            int _selectIndex,
            SpecifiedPositionType _spType
        )
        {
            // The item count comes from the new list, and everything below is rebuilt from it,
            // discarding the previous layout.
            mCellInfoNum = _dataList.Count;

            // CellInfo生成
            mCellInfoList.Clear();

            // Running sum of the sizes of the items before the current one. createCellInfo uses it
            // as that item's starting offset.
            float totalSize = 0;        // 合計サイズ保存用
            // Size of the last item. It fills gridCalc's offset slot when the content length is
            // computed.
            float beforeSize = 0;
            for (int i = 0; i < mCellInfoNum; ++i)
            {
                // The sum is passed before this item's size is added, so item i starts after items
                // 0..i-1. For example, sizes 100, 50 and 80 give starting sums 0, 100 and 150.
                mCellInfoList.Add(createCellInfo(i, _dataList[i], totalSize));  // 作成と追加
                totalSize += _dataList[i].size;
                beforeSize = _dataList[i].size;
            }

            // ScrollView範囲調節と変動分保存用情報計算
            float mBetweenScale = 0;
            // Horizontal is tested first, so a ScrollRect with both axes enabled is laid out
            // horizontally.
            if (mScrollRect.horizontal)
            {   // 横スクロールViewの場合
                // Content length = padding at both ends + (n - 1) spacings + all sizes. For
                // example, sizes 100, 50 and 80 with spacing 10 and padding 5 + 5 give 10 + 20 +
                // 230 = 260.
                mBetweenScale = gridCalc(mCellInfoNum - 1, mPadding.left + mPadding.right, totalSize - beforeSize, beforeSize);
                mScrollRect.content.sizeDelta = new Vector2(mBetweenScale, mScrollRect.content.sizeDelta.y);

                // With a viewport 200 wide, the 260 example leaves 60 units of scroll travel.
                mBetweenSize = mBetweenScale - mViewRectWidth;
            }
            else if (mScrollRect.vertical)
            {   // 縦スクロールViewの場合
                // Same length formula as the horizontal branch, applied to the content height.
                mBetweenScale = gridCalc(mCellInfoNum - 1, mPadding.top + mPadding.bottom, totalSize - beforeSize, beforeSize);
                mScrollRect.content.sizeDelta = new Vector2(mScrollRect.content.sizeDelta.x, mBetweenScale);
                mBetweenSize = mBetweenScale - mViewRectHeight;
            }

            // The initial scroll is applied before cells are created, so createCells picks its
            // visible items at the new offset.
            if (_selectIndex != NONE_VALUE)
            {
                switch (_spType)
                {
                    case SpecifiedPositionType.FIT:
                        FitRangeScroll(_selectIndex);
                        break;
                    case SpecifiedPositionType.TOP:
                        RangeTopScroll(_selectIndex);
                        break;
                    case SpecifiedPositionType.LAST:
                        RangeLastScroll(_selectIndex);
                        break;
                }
            }

            // 予期しない場所にスクロールバーを見せてしまわないようにする
            if (mScrollRect.horizontal)
            {
                // If the viewport end now reaches past the content end, the content is pulled back
                // so the two ends meet. This is skipped when the content is no longer than the
                // viewport.
                if (mBetweenScale > mViewRectWidth && topPosition() + mViewRectWidth > mBetweenScale)
                {
                    // Horizontal content moves toward negative x as it scrolls, hence the negated
                    // offset.
                    mScrollRect.content.anchoredPosition = new Vector2(-(mBetweenScale - mViewRectWidth), mScrollRect.content.anchoredPosition.y);
                    
                }
            }else if(mScrollRect.vertical)
            {
                // Same clamp for the vertical axis: the content moves so its bottom meets the
                // viewport bottom.
                if(mBetweenScale > mViewRectHeight && topPosition() + mViewRectHeight > mBetweenScale)
                {
                    mScrollRect.content.anchoredPosition = new Vector2(mScrollRect.content.anchoredPosition.x, mBetweenScale - mViewRectHeight);
                }
            }

            // Cell生成
            createCells();

            // Reference for the first onScrollValueChanged is the start offset of the first
            // visible item. With no items, getCellTopPosition returns NONE_VALUE here.
            mPrevScrollPosition = getCellTopPosition(mCurrentTopIndex);     // 基準値として保存
        }

        /// <summary>
        /// CellInfo生成
        /// </summary>
        /// <param name="_index">配列index</param>
        /// <param name="_data">表示用情報</param>
        /// <param name="_totalSize">合計縦サイズ</param>
        /// <returns></returns>
        private CellInfo createCellInfo(
            int _index,
            CellData _data,
            float _totalSize
        )
        {
            // Cell情報セット
            CellInfo info = new CellInfo
            {
                index = _index,
                data = _data
            };

            // 表示位置計算
            Vector2 calcPosition = Vector2.zero;

            // Offsets are distances from the content origin along the scroll axis, and the pivot
            // terms cancel. So topPosition = padding + index * spacing + sizes before, and
            // lastPosition adds the item's own size.
            if (mScrollRect.horizontal)
            {
                Vector2 cellSize = new Vector2(_data.size, mFixedCellSize);                // 実セルサイズ
                Vector2 pivot = mBaseCellClass.rectTransform.pivot;
                // Distance from the cell's lower-left corner to its pivot. The anchored position
                // refers to the pivot, so this distance is added to put the cell edge at its
                // computed start.
                Vector2 pivotOffset = cellSize * pivot;
                // Cell rectangle relative to its pivot, so xMin = -pivotOffset.x and xMax = size -
                // pivotOffset.x.
                Rect itemRect = new Rect(-pivotOffset, cellSize);
                // Pivot-adjusted anchored x. For example, left padding 5, index 2, spacing 10,
                // preceding sizes 150, and pivot 0.5 on width 80 give 5 + 20 + 150 + 40 = 215.
                calcPosition.x = gridCalc(_index, mPadding.left, _totalSize, pivotOffset.x);
                // Cross-axis placement uses only the top padding and the pivot offset. It is
                // negated because Unity's y axis points up.
                calcPosition.y = -gridCalc(0, mPadding.top, 0, pivotOffset.y);
                // In that example, 215 - 40 = 175 for the start and 215 + 40 = 255 for the end,
                // whatever the pivot is.
                info.topPosition = calcPosition.x + itemRect.xMin;
                info.lastPosition = calcPosition.x + itemRect.xMax;
            }
            else if (mScrollRect.vertical)
            {
                Vector2 cellSize = new Vector2(mFixedCellSize, _data.size);                   // 実セルサイズ
                Vector2 pivot = mBaseCellClass.rectTransform.pivot;
                Vector2 pivotOffset = cellSize * pivot;
                Rect itemRect = new Rect(-pivotOffset, cellSize);
                calcPosition.x = gridCalc(0, mPadding.left, 0, pivotOffset.x);
                // Negated so that later items sit further down in Unity's y-up space.
                calcPosition.y = -gridCalc(_index, mPadding.top, _totalSize, pivotOffset.y);
                // The sign is flipped back so vertical offsets grow downward like horizontal ones
                // do. This matches topPosition(), which returns the content's anchored y.
                info.topPosition = -(calcPosition.y - itemRect.yMin);
                info.lastPosition = -(calcPosition.y - itemRect.yMax);
            }

            // Pivot-relative anchored position, which updateCell applies to whichever cell shows
            // this item.
            info.position = calcPosition;

            return info;            
        }

        /// <summary>
        /// Cell作成
        /// Scroll表示位置に合わせて必要なCellのみセット
        /// </summary>
        private void createCells()
        {
            // Visible range in the same offset space as CellInfo.topPosition and lastPosition.
            float topPos = topPosition();       // 表示エリア上端
            float lastPos = lastPosition();     // 表示エリア下端

            bool isTopSetting = false;

            for (int i = 0; i < mCellInfoNum; ++i)
            {
                CellInfo info = mCellInfoList[i];
                // Inclusive overlap test, so an item that only touches a viewport edge still gets
                // a cell.
                if (info.lastPosition >= topPos && info.topPosition <= lastPos)
                {   // 表示エリア内にCellの一部でもあれば作成

                    // The first overlapping item becomes mCurrentTopIndex. Later cells are
                    // appended after it, so mCellList[0] matches it.
                    if (!isTopSetting)
                    {   // 最初のCell(一番上に表示できるCell)index
                        mCurrentTopIndex = i;
                        isTopSetting = true;
                    }

                    // No early exit: every item is tested, and matching ones are appended in item
                    // order.
                    addCell(info);
                }
            }
        }

        /// <summary>
        /// Cell生成
        /// Prefab生成とSetup
        /// </summary>
        /// <param name="_info"></param>
        private Cell _createCell(CellInfo _info)
        {
            // Prefab生成
            GameObject cell = Instantiate(mBasePrefab, mScrollRect.content);


                // The component is fetched from the new instance, not from mBasePrefab.
                Cell script = cell.GetComponent<Cell>();
                // When the instance has no Cell component, the error is logged and null is
                // returned to the caller.
                if (script == null)
                {
                    Debug.LogErrorFormat("NORMEREL.ReuseScroll.VariableScrollView: Cell is not AddComponent.");
                    return null;
                }

                // 横のセルの大きさを縦のセルのサイズに合わせる処理
                if (mScrollRect.horizontal)
                {   // 横スクロールViewの場合
                    // The cross-axis size is set only here. updateCell changes just the
                    // scroll-axis size, so recycled cells keep this value.
                    script.ChangeHeight(mFixedCellSize);
                }
                else if (mScrollRect.vertical)
                {   // 縦スクロールViewの場合
                    script.ChangeWidth(mFixedCellSize);
                }

                // Binds position, data and scroll-axis size before the cell goes to addCell or
                // addInsertCell.
                updateCell(script, _info);

                return script;
            
        }

        /// <summary>
        /// Cell生成＆登録
        /// </summary>
        /// <param name="_info">登録情報</param>
        private void addCell(CellInfo _info)
        {

            Cell script = _createCell(_info);

            // Appending keeps mCellList ordered from the first visible item to the last.
            mCellList.Add(script);
        }


        /// <summary>
        /// Cell生成＆登録
        /// </summary>
        /// <param name="_info">登録情報</param>
        private void addInsertCell(CellInfo _info)
        {

            Cell script = _createCell(_info);

            // Front insertion is used when scrolling back reveals an item before mCurrentTopIndex.
            mCellList.Insert(0, script);
        }

        /// <summary>
        /// Cell表示情報更新
        /// </summary>
        /// <param name="_cell">更新対象Cell</param>
        /// <param name="_info">更新情報</param>
        private void updateCell(Cell _cell, CellInfo _info)
        {
            // Runs for new and recycled cells alike, so every per-item property has to be set
            // here.
            _cell.position = _info.position;
            // Also passes the item index. onScrollValueChanged later reads it back through
            // script.index to find which item a cell shows.
            _cell.UpdateData(_info.index, _info.data);

            if (mScrollRect.horizontal)
            {
                // 横スクロール
                _cell.ChangeWidth(_info.data.size);
            }
            else if (mScrollRect.vertical)
            {
                // 縦スクロール
                _cell.ChangeHeight(_info.data.size);
            }
        }


        /// <summary>
        /// グリッド位置計算 
        /// </summary>
        /// <param name="_siftCount">作成数</param>
        /// <param name="_padding">paddingサイズ</param>
        /// <param name="offset">Heightオフセット値</param>
        /// <returns></returns>
        private float gridCalc(int _siftCount, float _padding, float _totalSize, float _offset)
        {
            // For example, padding 5, two preceding items, spacing 10, preceding sizes 150 and
            // offset 40 give 5 + 20 + 150 + 40 = 215.
            return _padding + _siftCount * (mSpacing) + _totalSize + _offset;
        }



        /// <summary>
        /// Scrollバー変動値に合わせ必要なものだけ作成/削除する
        /// </summary>
        /// <param name="_vec">Scrollバーの値</param>
        private void onScrollValueChanged(Vector2 _vec)
        {
            // With no items, mCellInfoList[mCurrentTopIndex] below would be out of range, so the
            // method returns without doing anything.
            if (mCellInfoNum == 0)
            {
                return;
            }

            // Added to the saved reference after recycling: left padding for horizontal lists,
            // minus top padding for vertical ones.
            float contentOffset = 0;

            if (mScrollRect.horizontal)
            {
                contentOffset = mPadding.left;
            }
            else if (mScrollRect.vertical)
            {
                contentOffset = -mPadding.top;
            }

            float scrollTopPos = topPosition();        // 表示エリア上端
            float scrollLastPos = lastPosition();      // 表示エリア下端
            int cellCount = mCellList.Count;

            // Positive when the viewport has moved toward the content end since the saved
            // reference, negative when it has moved back.
            float abs = scrollTopPos - mPrevScrollPosition;     //正で下スクロール


            // 下にスクロール
            if (abs > 0)
            {
                int counter = 0;
                // First item not yet bound to a cell, which is the item after the one shown by the
                // last cell in mCellList.
                int cellIndex = mCurrentTopIndex + cellCount;

                // 更新していくindex
                for (int i = mCurrentTopIndex; i < mCellInfoNum; ++i)
                {
                    CellInfo info = mCellInfoList[i];
                    // This item has scrolled fully past the viewport start. The front cell of
                    // mCellList is moved to the end and rebound to the next unbound item.
                    if (info.lastPosition < scrollTopPos)
                    {   // Topより上にあるCellは使い回して末尾に移動して値更新
                        int updateIndex = cellIndex + counter;

                        // Past the last item nothing is rebound and counter stays put, so
                        // mCurrentTopIndex advances only by the number of rebound cells.
                        if ((updateIndex >= 0) && (mCellInfoNum > updateIndex))
                        {
                            // 先頭Cellの更新
                            Cell script = mCellList[0];
                            mCellList.RemoveAt(0);      // list移動
                            mCellList.Add(script);      // list移動

                            updateCell(script, mCellInfoList[updateIndex]);

                            counter++;
                        }
                    }
                    else
                    {   // Topにかかるものは上から

                        // Items are ordered by offset, so the first one still overlapping the
                        // viewport ends the scan.
                        break;
                    }
                }

                // 新しくTopより下に来るCellがあるか？
                for (int i = cellIndex + counter; i < mCellInfoNum; ++i)
                {
                    CellInfo info = mCellInfoList[i];
                    // Continues from the first unbound item. Each item whose start lies within the
                    // viewport end gets a new cell appended, and the scan stops at the first item
                    // beyond it.
                    if (info.topPosition <= scrollLastPos)
                    {
                        addCell(info);
                    }
                    else
                    {   //もう消えてしまったからここまで
                        break;
                    }
                }

                // The reference moves only when cells were recycled. A small scroll that recycles
                // nothing keeps comparing against the older offset.
                if (counter > 0)
                {
                    mCurrentTopIndex += counter;
                    // New reference is the start offset of the new first item plus the padding
                    // term.
                    mPrevScrollPosition = mCellInfoList[mCurrentTopIndex].topPosition + contentOffset;       // 保存 
                }
            }
            else if (abs < 0)
            {
                // Backward work starts only once the viewport start moves before the current first
                // item's start. For example, a first item at 175 and a viewport start of 160
                // trigger it.
                if (scrollTopPos < mCellInfoList[mCurrentTopIndex].topPosition)
                {
                    int counter = 0;
                    // Walks item indices backward from the one just before mCurrentTopIndex.
                    int cellIndex = mCurrentTopIndex - 1;
                    // Position of the last cell in mCellList, the candidate to move to the front.
                    int index = mCellList.Count - 1;

                    for (int i = cellIndex; i >= 0; --i)
                    {
                        CellInfo info = mCellInfoList[i];
                        // Items that end after the viewport start are visible or below it. The
                        // scan does not stop at the first item that fails this test.
                        if (info.lastPosition > scrollTopPos)
                        {   // Topより上にかかるものは上から
                            int updateIndex = cellIndex - counter;
                            if ((updateIndex >= 0) && (mCellInfoNum > updateIndex))
                            {
                                Cell script = mCellList[index];
                                // Item shown by the last cell, looked up through the index stored
                                // in that cell.
                                CellInfo script_info = mCellInfoList[script.index];
                                // If the last cell's item is still inside the viewport, that cell
                                // cannot be reused. A new cell is inserted at the front instead,
                                // and index is reset to the end of the list.
                                if (script_info.topPosition <= scrollLastPos)
                                {
                                    addInsertCell(mCellInfoList[i]);
                                    index = mCellList.Count - 1;
                                }
                                else
                                {
                                    // 今表示してない末尾Cellの更新
                                    mCellList.RemoveAt(index);
                                    // The off-screen last cell moves to the front and is rebound
                                    // to the item before the current first one.
                                    mCellList.Insert(0, script);    // list移動

                                    updateCell(script, mCellInfoList[updateIndex]);
                                }
                                counter++;
                            }
                        }
                    }

                    if (counter > 0)
                    {
                        // The first item moves back by one for every cell bound at the front,
                        // whether new or recycled.
                        mCurrentTopIndex -= counter;
                        mPrevScrollPosition = (mCellInfoList[mCurrentTopIndex].topPosition + contentOffset);       // 保存 
                    }
                }
            }
        }



        /// <summary>
        /// スクロールビュー範囲上端取得
        /// </summary>
        /// <returns></returns>
        private float topPosition()
        {
            // Offset of the viewport start in CellInfo space. Horizontal content moves toward
            // negative x and vertical content toward positive y as it scrolls, and 0 is returned
            // when neither axis is enabled.
            if (mScrollRect.horizontal)
            {
                return -mScrollRect.content.anchoredPosition.x;
            }
            else if (mScrollRect.vertical)
            {
                return mScrollRect.content.anchoredPosition.y;
            }
            return 0;
        }
        /// <summary>
        /// スクロールビュー範囲下端取得
        /// </summary>
        /// <returns></returns>
        private float lastPosition()
        {
            // Viewport start plus the viewport length along the scroll axis.
            if (mScrollRect.horizontal)
            {
                return -mScrollRect.content.anchoredPosition.x + mViewRectWidth;
            }else if (mScrollRect.vertical)
            {
                return mScrollRect.content.anchoredPosition.y + mViewRectHeight;
            }
            return 0;
        }
        /// <summary>
        /// スクロール位置指定(上側)
        /// 横向きの場合にはscrollRect右端に来るように設定
        /// </summary>
        /// <param name="_top">Topに来るように設定する値(未設定時にはNONE_VALUE)</param>
        private void NormalizedPositionTop(float _top)
        {
            // A NONE_VALUE target falls back to the start of the last item. An out-of-range index
            // also ends up here, because getCellTopPosition returns NONE_VALUE for it.
            if (_top == NONE_VALUE)
            {
                if(mCellInfoNum > 0) // = 全てのCell数
                    _top = mCellInfoList[mCellInfoNum - 1].topPosition;
            }

            if (mScrollRect.horizontal)
            {
                // Offset divided by travel. For example, offset 30 with mBetweenSize 60 gives 0.5,
                // and Clamp01 holds targets beyond the end at the limit.
                mScrollRect.horizontalNormalizedPosition = Mathf.Clamp01((_top) / mBetweenSize);
            }
            else if (mScrollRect.vertical)
            {
                // Inverted because 1 is the top of a vertical ScrollRect. For example, offset 100
                // with travel 400 gives 0.75.
                mScrollRect.verticalNormalizedPosition = Mathf.Clamp01(1 - ((_top) / mBetweenSize));
            }
        }

        /// <summary>
        /// スクロール位置指定(下側)
        /// 横向きの場合にはscrollRect右端に来るように設定
        /// </summary>
        /// <param name="_last">Lastに来るように設定する値(未設定時にはNONE_VALUE)</param>
        private void horizontalNormalizedPositionLast(float _last)
        {
            // A NONE_VALUE target falls back to the end of the last item.
            if (_last == NONE_VALUE)
            {
                if (mCellInfoNum > 0) // = 全てのCell数
                    _last = mCellInfoList[mCellInfoNum - 1].lastPosition;
            }

            if (mScrollRect.horizontal)
            {
                // Subtracting the viewport length makes the given offset the viewport end. For
                // example, end 255, view 200 and travel 60 give 55 / 60 ≈ 0.92.
                mScrollRect.horizontalNormalizedPosition = Mathf.Clamp01((_last - mViewRectWidth) / mBetweenSize);
            }
            else if (mScrollRect.vertical)
            {
                // Inverted like the vertical case of NormalizedPositionTop. For example, end 700,
                // view 300 and travel 400 give 1 - 1 = 0, the bottom.
                mScrollRect.verticalNormalizedPosition = Mathf.Clamp01(1 - ((_last - mViewRectHeight) / mBetweenSize));
            }
        }

        /// <summary>
        /// Cell情報からCell.top(左)位置取得
        /// 縦スクロールではCell.bottomが上がるため、thisから取得してください
        /// </summary>
        /// <param name="_index">対象Cellindex</param>
        /// <returns></returns>
        protected float getCellTopPosition(int _index)
        {
            // Out-of-range indices yield NONE_VALUE instead of throwing.
            if ((_index >= 0) && (mCellInfoNum > _index))
            {
                return mCellInfoList[_index].topPosition;
            }
            return NONE_VALUE;
        }

        /// <summary>
        /// Cell情報からCell.last(右)位置取得
        /// 縦スクロールではCell.topが下がるため、thisから取得してください
        /// </summary>
        /// <param name="_index">対象Cellindex</param>
        /// <returns></returns>
        protected float getCellLastPsition(int _index)
        {
            if ((_index >= 0) && (mCellInfoNum > _index))
            {
                return mCellInfoList[_index].lastPosition;
            }
            return NONE_VALUE;
        }


        /// <summary>
        /// 初期値設定
        /// </summary>
        /// <param name="_dataList">表示情報list</param>
        /// <param name="_selectIndex">初期スクロールする要素Index</param>
        /// <param name="_spType">スクロール位置調整</param>
        public virtual void Initialize(
            List<CellData> _dataList,
            int _selectIndex = -1,
            SpecifiedPositionType _spType = SpecifiedPositionType.FIT
        )
        {
            // ScrollView範囲情報取得
            RectTransform contentRect = mScrollRect.GetComponent<RectTransform>();
            // The viewport size comes from the ScrollRect's own RectTransform. It is stored before
            // InitializeListView because that method needs it for the travel, the end clamp and
            // the visible range.
            if(contentRect != null)
            {
                mViewRectWidth = contentRect.rect.width;
                mViewRectHeight = contentRect.rect.height;
            }
            else
            {
                Debug.LogError("NORMEREL.ReuseScroll.VariableScrollView: mScrollRect.content.GetComponent<RectTransform>() is Null.");
                return;
            }

                // Has to follow the size capture. Awake must also have run, so that mBaseCellClass
                // is set for createCellInfo.
                InitializeListView(_dataList, _selectIndex, _spType);
        }


        /// <summary>
        /// リソース削除
        /// Index指定でリソース削除
        /// </summary>
        /// <param name="_removeIndex">削除Cell_index</param>
        /// <param name="_selectIndex">再表示後にスクロールしたい表示Cellのindex</param>
        /// <param name="_spType">再表示後のスクロール位置(デフォルトでは上まで</param>
        public virtual void RemoveIndex(
            int _removeIndex,
            int _selectIndex = -1,
            SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
        {
            // Indices outside the list are ignored, and nothing is rebuilt.
            if ((_removeIndex >= 0) && (mCellInfoNum > _removeIndex))
            {
                // 対象Index削除
                mCellInfoList.Remove(mCellInfoList[_removeIndex]);
                mCellInfoNum = mCellInfoList.Count;     // 要素数再取得

                // Data情報リストに再変換
                List<CellData> newList = new List<CellData>();
                for(int i = 0; i < mCellInfoNum; ++i)
                {
                    // Remaining data, kept in order. Items after the removed one shift down one
                    // index, and ResetListView recomputes all offsets.
                    newList.Add(mCellInfoList[i].data);
                }

                // Rebuilds every cell instead of adjusting the existing ones.
                ResetListView(newList, _selectIndex, _spType);
            }
        }

        /// <summary>
        /// 構築してある表示を初期化しList表示を再度作成
        /// </summary>
        /// <param name="_selectIndex">再表示後にスクロールしたい表示Cellのindex</param>
        /// <param name="_spType">再表示後のスクロール位置(デフォルトでは上まで</param>
        public void ResetListView
        (
            List<CellData> _newList,
            int _selectIndex = -1,
            SpecifiedPositionType _spType = SpecifiedPositionType.FIT
        )
        {
            // リソース削除
            foreach (Cell t in mCellList)
            {
                // Unity defers Destroy to the end of the frame, so the old objects can still exist
                // while the new cells are created.
                Destroy(t.gameObject);
            }

            // 再生成
            mCellList.Clear();
            // mCellList is emptied first because InitializeListView only appends to it.
            InitializeListView(_newList, _selectIndex, _spType);
        }

        /// <summary>
        /// 全てのプレハブ削除
        /// </summary>
        public void ClearListView()
        {
            // リソース削除
            foreach (Cell t in mCellList)
            {
                Destroy(t.gameObject);
            }

            // 再生成
            mCellList.Clear();
            // An empty list leaves no cells and sets mCellInfoNum to 0, so onScrollValueChanged
            // returns immediately.
            InitializeListView(new List<CellData>(),-1, SpecifiedPositionType.FIT);
        }

        /// <summary>
        /// 関数呼び出した要素がScrolウィンドウ内に収まるまでスクロール
        /// </summary>
        /// <param name="_index"></param>
        public void FitRangeScroll(int _index)
        {
            float topPos = getCellTopPosition(_index);
            float lastPos = getCellLastPsition(_index);
            
            // If the item's end lies beyond the viewport end, its start is aligned to the viewport
            // start. Otherwise, if its start lies before the viewport start, its end is aligned to
            // the viewport end. A fully visible item causes no scroll.
            if (lastPos > lastPosition())
            {
                NormalizedPositionTop(topPos);
                return;
            }
            if (topPos < topPosition())
            {
                horizontalNormalizedPositionLast((lastPos));
                return;
            }
        }

        /// <summary>
        /// 関数呼び出ししたデータをウィンドウ先頭に配置するまでスクロールします
        /// </summary>
        /// <param name="_index"></param>
        public void RangeTopScroll(int _index)
        {
            float topPos = getCellTopPosition(_index);
            // Puts the item's start at the viewport start, clamped to the ends of the travel.
            NormalizedPositionTop(topPos);
            return;
        }



        /// <summary>
        /// 関数呼び出ししたデータをウィンドウ末尾に配置するまでスクロールします
        /// </summary>
        /// <param name="_index"></param>
        public void RangeLastScroll(int _index)
        {
            float lastPos = getCellLastPsition(_index);
            // Puts the item's end at the viewport end, clamped the same way.
            horizontalNormalizedPositionLast(lastPos);
            return;
        }


        /// <summary>
        /// 各Cell用の情報
        /// </summary>
        protected class CellInfo
        {
            /// <summary>
            /// Position in mCellInfoList, which is also passed to cells through UpdateData.
            /// </summary>
            public int index = 0;
            public CellData data;

            public Vector2 position;
            /// <summary>
            /// Start and end distances from the content origin along the scroll axis. They stay
            /// fixed until the list is rebuilt.
            /// </summary>
            public float topPosition = 0;
            public float lastPosition = 0;
        }

    }

}
