using System.Collections.Generic;
using UnityEngine;
using Delta.Ui.GameMenu;
using Delta.Network.Container;
using NORMEREL.ReuseScroll;

public class AreaGridScrollView : GridScrollView<NodeArea, NodeAreaGridScrollData>
{
    private Dictionary<uint, NodeAreaGridScrollData> mDataDic = new Dictionary<uint, NodeAreaGridScrollData>(); // データ群

    //--------------------------------------------------------------------
    // enum定義
    //--------------------------------------------------------------------

    /// <summary> エリア </summary>
    public enum Area
    {
        /// <summary> 全て </summary>
        All = 0,

        /// <summary> 出入り可能 </summary>
        Available,

        /// <summary> 無し </summary>
        None,

        /// <summary> MAX(使わない) </summary>
        MAX,
    }

    /// <summary> 公開設定 </summary>
    public enum PublishingSettings
    {
        /// <summary> 招待のみ </summary>
        Invite = 10,

        /// <summary> 招待のみプラス </summary>
        InvitePlus = 15,

        /// <summary> フレンド </summary>
        Friend = 20,

        /// <summary> フレンドプラス </summary>
        FriendPlus = 25,

        /// <summary> 全員 </summary>
        All = 30,

        /// <summary> サークル </summary>
        Circle = 35,

        /// <summary> サークルプラス </summary>
        CirclePlus = 40,

        /// <summary> MAX(使わない) </summary>
        MAX = 45,
    }

    /// <summary> イベントカテゴリ </summary>
    public enum EventCategory
    {
        /// <summary> カテゴリ１ </summary>
        Category1 = 0,

        /// <summary> カテゴリ２ </summary>
        Category2,

        /// <summary> カテゴリ３ </summary>
        Category3,

        /// <summary> カテゴリ４ </summary>
        Category4,

        /// <summary> カテゴリ５ </summary>
        Category5,

        /// <summary> カテゴリ６ </summary>
        Category6,

        /// <summary> カテゴリ７ </summary>
        Category7,

        /// <summary> カテゴリ８ </summary>
        Category8,

        /// <summary> カテゴリ９ </summary>
        Category9,

        /// <summary> カテゴリ１０ </summary>
        Category10,

        /// <summary> カテゴリ１１ </summary>
        Category11,

        /// <summary> カテゴリ１２ </summary>
        Category12,

        /// <summary> カテゴリ１３ </summary>
        Category13,

        /// <summary> カテゴリ１４ </summary>
        Category14,

        /// <summary> カテゴリ１５ </summary>
        Category15,

        /// <summary> カテゴリ１６ </summary>
        Category16,

        /// <summary> カテゴリ１７ </summary>
        Category17,

        /// <summary> カテゴリ１８ </summary>
        Category18,

        /// <summary> カテゴリ１９ </summary>
        Category19,

        /// <summary> カテゴリ２０ </summary>
        Category20,

        /// <summary> カテゴリ２１ </summary>
        Category21,

        /// <summary> カテゴリ２２ </summary>
        Category22,

        /// <summary> カテゴリ２３ </summary>
        Category23,

        /// <summary> カテゴリ２４ </summary>
        Category24,

        /// <summary> カテゴリ２５ </summary>
        Category25,

        /// <summary> カテゴリ２６ </summary>
        Category26,

        MAX,
    }

    /// <summary> 開催時間 </summary>
    public enum EventOpenTime
    {
        All = 0,
        Opened,
        Close,

        MAX
    }

    // ルーム内最大カテゴリ数
    private const int roomCategoryMax = 3;

    //------------------------------------------------------------------------
    // 継承
    //------------------------------------------------------------------------
    /// <summary> 初期化 </summary>
    /// <param name="_dataList">一覧表示するデータ群</param>
    /// <param name="_selectIndex">初期状態で選択状態にするオブジェクトの数値（-1で解除）</param>
    public override void Initialize(List<NodeAreaGridScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
    {
        // Invisible items are collected first and removed after the loop, because the list cannot
        // be changed while it is being enumerated.
        List<NodeAreaGridScrollData> invisibleDataList = new List<NodeAreaGridScrollData>();
        foreach (NodeAreaGridScrollData item in _dataList)
        {
            // イベントリストに表示しないならリストから削除
            if (item.eventAreaInfo != null && item.eventAreaInfo.isInvisible)
            {
                invisibleDataList.Add(item);
                continue;
            }

            // Dictionary.Add throws on a duplicate id, and a second Initialize without Clear
            // repeats every id.
            mDataDic.Add(item.id, item);
        }

        for (int i = 0; i < invisibleDataList.Count; i++)
        {
            _dataList.Remove(invisibleDataList[i]);
        }

        // The caller's list is modified, so after this call it no longer holds the hidden items.
        base.Initialize(_dataList, _selectIndex, _spType);
    }

    //------------------------------------------------------------------------
    // メソッド
    //------------------------------------------------------------------------
    /// <summary> クリア </summary>
    public void Clear()
    {
        ClearListView();
        mDataDic.Clear();
    }

    /// <summary> 昇順リセット </summary>
    public void AscendingReset()
    {
        // mDataDicからidのみの配列を生成
        List<uint> keyList = new List<uint>(mDataDic.Keys);
        // The list is rebuilt in id order from mDataDic, which holds only visible items, and
        // scrolled to the top.
        keyList.Sort(SortAlgolithms.Ascending);
        int count = keyList.Count;
        List<NodeAreaGridScrollData> dataList = new List<NodeAreaGridScrollData>();
        for (int i = 0; i < count; ++i)
        {
            dataList.Add(mDataDic[keyList[i]]);
        }
        ResetListView(dataList, 0, SpecifiedPositionType.TOP);
    }

    /// <summary> 降順リセット </summary>
    public void DescendingReset()
    {
        // mDataDicからidのみの配列を生成
        List<uint> keyList = new List<uint>(mDataDic.Keys);
        keyList.Sort(SortAlgolithms.Descending);
        int count = keyList.Count;
        List<NodeAreaGridScrollData> dataList = new List<NodeAreaGridScrollData>();
        for (int i = 0; i < count; ++i)
        {
            dataList.Add(mDataDic[keyList[i]]);
        }
        ResetListView(dataList, 0, SpecifiedPositionType.TOP);
    }

    //------------------------------------------------------------------------
    // 内部プライベート関数
    //------------------------------------------------------------------------

    /// <summary> 指定したIDのインデックスを取得 </summary>
    /// <param name="_id">IDの値</param>
    /// <returns>インデックス(見つからなかった場合は「-1」を返します)</returns>
    private int GetIndexToID(uint _id)
    {
        int max = mCellInfoList.Count;
        for (int i = 0; i < max; ++i)
        {
            // Indexes come from the current cell list, so they change after every reset or filter.
            if (mCellInfoList[i].data.id == _id) return i;
        }
        return -1;
    }

    /// <summary> ルームidからスクロールデータを取得 </summary>
    public NodeAreaGridScrollData GetTargetNodeAreaGridScrollData(string targetRoomUuid)
    {
        // When several entries match, the last one found is returned, and the order follows
        // dictionary enumeration. Null means no match.
        NodeAreaGridScrollData returnData = null;
        foreach (var item in mDataDic)
        {
            // For a folder only its children are checked, and the folder's own eventAreaInfo is
            // never used. Plain entries must have a non-null eventAreaInfo.
            if (item.Value.folderDatas != null && item.Value.folderDatas.Count != 0)
            {
                foreach (var folderData in item.Value.folderDatas)
                {
                    if (folderData.eventAreaInfo.roomUuid == targetRoomUuid)
                    {
                        returnData = item.Value;
                    }
                }
            }
            else
            {
                if (item.Value.eventAreaInfo.roomUuid == targetRoomUuid)
                {
                    returnData = item.Value;
                }
            }
        }
        return returnData;
    }

    /// <summary> ルームidからフォルダ格納時のスクロールデータを取得 </summary>
    public NodeAreaGridScrollData GetTargetFolderNodeAreaGridScrollData(string targetRoomUuid)
    {
        // Returns the child item inside its folder, not the folder entry. Null means no folder
        // holds the room.
        NodeAreaGridScrollData returnData = null;
        foreach (var item in mDataDic)
        {
            if (item.Value.folderDatas != null && item.Value.folderDatas.Count != 0)
            {
                foreach (var folderData in item.Value.folderDatas)
                {
                    if (folderData.eventAreaInfo.roomUuid == targetRoomUuid)
                    {
                        returnData = folderData;
                    }
                }
            }
        }
        return returnData;
    }

    /// <summary> カテゴリ選択チェック </summary>
    private bool CheckCategory(int[] category)
    {
        // Only the first roomCategoryMax entries are read, so a shorter non-null array throws.
        if (category == null)
        {
            return false;
        }

        // ルーム内最大カテゴリ数分繰り返し
        for (int i = 0; i < roomCategoryMax; i++)
        {
            EventCategory roomCategory = (EventCategory)System.Enum.ToObject(typeof(EventCategory), category[i]);
        }

        return false;
    }

    public void CategoryEvents()
    {
        List<NodeAreaGridScrollData> rearrangeEventLists = new List<NodeAreaGridScrollData>();

        foreach (var item in mDataDic)
        {
        }

        ResetListView(rearrangeEventLists, 0, SpecifiedPositionType.TOP);
    }
}
