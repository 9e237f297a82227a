/*
 * Grid scroll view of room cells that also keeps its own id-keyed dictionary of every row passed
 * to Initialize. From that dictionary the list can be rebuilt in ascending or descending id order,
 * or narrowed to the rooms that carry one category id. Each rebuild passes a new list to
 * ResetListView and leaves the dictionary unchanged, and Clear empties both the view and the
 * dictionary. When the data is replaced, Clear must run before Initialize, or ids already present
 * make Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NORMEREL.ReuseScroll;

public class RoomGridScrollView : GridScrollView<Delta.Ui.GameMenu.NodeRoom, NodeRoomGridScrollData> {

    /// <summary>
    /// Number of category ids read from each room. SelectedCategory and CheckCategory index up to
    /// this bound, so each sequence must hold at least three entries.
    /// </summary>
    private const int roomCategoryMax = 3;

    public override void Initialize( List<NodeRoomGridScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT ) {

        // Every row is registered by id before the base view is built. A repeated id makes
        // Dictionary.Add throw ArgumentException, and base.Initialize is then never reached.
        foreach (var item in _dataList)
        {
            mDataDic.Add(item.id, item);
        }
        
        base.Initialize(_dataList, _selectIndex, _spType);		
    }

	public void Clear() {
		ClearListView();
		// The dictionary is emptied as well, so a later Initialize can add the same ids again.
		mDataDic.Clear();
	}

    /// <summary>
    /// Rebuilds the view from every stored row, ordered by id from smallest to largest. For
    /// example, ids {7, 2, 5} give rows 2, 5, 7. Rows left out by SelectedCategory come back here.
    /// </summary>
    public void AscendingReset() {
        List<uint> ids = new List<uint>(mDataDic.Keys);

        ids.Sort(SortAlgolithms.Ascending);

        int count = ids.Count;
        List<NodeRoomGridScrollData> sortList = new List<NodeRoomGridScrollData>();
        for (int i = 0; i < count; i++) {
            sortList.Add(mDataDic[ids[i]]);
        }
        ResetListView(sortList);
    }

    /// <summary>
    /// Same as AscendingReset with the comparison reversed, so ids {7, 2, 5} give rows 7, 5, 2.
    /// </summary>
    public void DescendingReset() {
        List<uint> ids = new List<uint>(mDataDic.Keys);

        ids.Sort(SortAlgolithms.Descending);

        int count = ids.Count;
        List<NodeRoomGridScrollData> sortList = new List<NodeRoomGridScrollData>();
        for (int i = 0; i < count; i++) {
            sortList.Add(mDataDic[ids[i]]);
        }
        ResetListView(sortList);
    }

    //--------------------------------------------------------------
    // 変数
    Dictionary<uint, NodeRoomGridScrollData> mDataDic = new Dictionary<uint, NodeRoomGridScrollData>();
    //--------------------------------------------------------------
    /// <summary>
    /// IDからデータのインデックスを参照する
    /// </summary>
    /// <param name="_id">ID</param>
    /// <returns>存在すればIndex、存在しなければ-1</returns>
    private int GetIndexToID( uint _id ) {
        // Scans mCellInfoList from front to back, and the first matching id wins.
        int count = mCellInfoList.Count;
        for (int i = 0; i < count; i++) {
            if (mCellInfoList[i].data.id == _id) {
                return i;
            }
        }
        return -1;
    }
    
      
    /// <summary>
    /// カテゴリー
    /// </summary>
    public enum EventOpenTime {
        All = 0,        // 全て
        Opened,         // 開催中
        Close,          // 未開催
        MAX,
    }
    
    /// <summary>
    /// カテゴリー
    /// </summary>
    public enum Ticket {
        All = 0,        // 全て
        Available,         // チケットあり
        None,          // チケットなし
        MAX,
    }

    /// <summary>
    /// カテゴリー
    /// </summary>
    public enum PublishingSettings {
        Invite = 10,
        InvitePlus = 15,
        Friend = 20,
        FriendPlus = 25,
        All = 30,
        Circle = 35,
        CirclePlus = 40,
        MAX = 45,
    }
    
	/// <summary>
	/// カテゴリー
	/// </summary>
	public enum EventCategory {
        /// <summary> 音楽・ライブ（P6#MUSIC） </summary>
        Category1 = 0,
        /// <summary>アニメ・映像（P6#ANIME）</summary>
        Category2,
        /// <summary>ゲーム・eスポーツ（P6#GAME）</summary>
        Category3,
        /// <summary>アイドル</summary>
        Category4,
        /// <summary>ファッション</summary>
        Category5,
        /// <summary>コスプレ</summary>
        Category6,
        /// <summary>旅行・登山</summary>
        Category7,
        /// <summary>メタバース</summary>
        Category8,
        /// <summary>ダンス</summary>
        Category9,
        /// <summary>トーク</summary>
        Category10,
        /// <summary>ペット</summary>
        Category11,
        /// <summary>スポーツ</summary>
        Category12,
        /// <summary>野球（P6#SPORTSBALL）</summary>
        Category13,
        /// <summary>アウトドア・フィットネス（P6#SPORTSOUTDOOR）</summary>
        Category14,
        /// <summary>グルメ・料理</summary>
        Category15,
        /// <summary>ドラマ</summary>
        Category16,
        /// <summary>映画</summary>
        Category17,
        /// <summary>公演</summary>
        Category18,
        /// <summary>芸術</summary>
        Category19,
        /// <summary>声優・俳優・お笑い（P6#ART）</summary>
        Category20,
        /// <summary>医療・健康・美容</summary>
        Category21,
        /// <summary>教養・教育</summary>
        Category22,
        /// <summary>テクノロジー</summary>
        Category23,
        /// <summary>ビジネス・経済</summary>
        Category24,
        /// <summary>チケット</summary>
        Category25,
        /// <summary>studio</summary>
        Category26,
        /// <summary>
        /// MAX is 26. Category1 starts at 0, so Category n has the value n-1 and Category26 is 25.
        /// </summary>
        MAX,
	};
    public void CategoryEvents()
    {
        List<NodeRoomGridScrollData> list = new List<NodeRoomGridScrollData>();

        foreach (var i in mDataDic)
        {
        }

        ResetListView(list);
    }
    bool CheckCategory(int[] category)
    {
        // A null array gives false before any indexing happens.
        if (category == null) return false;

        for(int i=0;i< roomCategoryMax;i++)
        {
            // Enum.ToObject does not check that the int is a defined member, so values outside
            // 0..25 still convert.
            EventCategory cate = (EventCategory)Enum.ToObject(typeof(EventCategory), category[i]);
        }

        return false;
    }
    /// <summary>
    /// 特定のカテゴリみ表示
    /// </summary>
    /// <param name="categoryID">カテゴリのID</param>
    public void SelectedCategory(int categoryID)
    {
        // Collects every stored room whose first three categoryIds include categoryID. For
        // example, ids {4, 9, 12} match 9. The break stops a room from being added twice when the
        // id repeats.
        List<NodeRoomGridScrollData> list = new List<NodeRoomGridScrollData>();

        foreach(var i in mDataDic.Values)
        {
            for (int j = 0; j < roomCategoryMax; j++)
            {
                if (i.RoomInfo.categoryIds[j] == categoryID)
                {
                    list.Add(i);
                    break;
                }
            }
        }

        // The view is rebuilt from this subset only, in dictionary enumeration order.
        // AscendingReset or DescendingReset brings back every row.
        ResetListView(list);
    }    
}
