/*
 * Keeps every avatar entry it is given in a dictionary keyed by id, and rebuilds the visible grid
 * from that dictionary, either sorted by id or filtered by avatar type. Initialize records the
 * entries and then hands the same list to the base grid. AddDatas can add more entries later. Each
 * reset method builds a fresh list and calls ResetListView scrolled to the top, and Clear empties
 * both the grid and the dictionary. The type used for the last filter is kept and exposed through
 * currentAvatarType.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Ui.GameMenu;
using Delta.Network.Container;
using NORMEREL.ReuseScroll;

public class AvatarGridScrollView : GridScrollView<NodeAvatar, NodeAvatarGridScrollData>
{
    private Dictionary<uint, NodeAvatarGridScrollData> mDataDic = new Dictionary<uint, NodeAvatarGridScrollData>(); // データ群
    private PopupAvatarListView.AvatarType currentAvatarType_;
    public PopupAvatarListView.AvatarType currentAvatarType { get { return currentAvatarType_; } }

    public override void Initialize(List<NodeAvatarGridScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
    {
        AddDatas(_dataList);
        base.Initialize(_dataList, _selectIndex, _spType);
    }

    public void AddDatas(List<NodeAvatarGridScrollData> _dataList)
    {
        foreach (var item in _dataList)
        {
            // An id already present is skipped, so the first entry seen for an id is kept;
            // Dictionary.Add would throw on the duplicate.
            if(! mDataDic.ContainsKey(item.id) )
            {
                mDataDic.Add(item.id, item);
            }
        }
    }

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
        // Sorting the key list with SortAlgolithms.Ascending and then looking each key up makes
        // the grid order follow the ids rather than the dictionary's enumeration order.
        keyList.Sort(SortAlgolithms.Ascending);
        int count = keyList.Count;
        List<NodeAvatarGridScrollData> dataList = new List<NodeAvatarGridScrollData>();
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
        // Same rebuild as AscendingReset, but the keys are ordered with SortAlgolithms.Descending.
        keyList.Sort(SortAlgolithms.Descending);
        int count = keyList.Count;
        List<NodeAvatarGridScrollData> dataList = new List<NodeAvatarGridScrollData>();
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
            // Linear scan of the base class's cell list; returns the position of the first cell
            // whose data has the id, or -1 when none does.
            if (mCellInfoList[i].data.id == _id) return i;
        }
        return -1;
    }

    public void TypeReset(PopupAvatarListView.AvatarType avatarType)
    {
        // The type is stored before filtering, so currentAvatarType reflects the last request even
        // when no entry matches it.
        currentAvatarType_ = avatarType;
        List<NodeAvatarGridScrollData> dataList = new List<NodeAvatarGridScrollData>();
        foreach (var item in mDataDic)
        {
            // Only entries whose avatarType equals the argument are kept, in dictionary
            // enumeration order rather than sorted by id.
            if (item.Value.avatarType == avatarType)
            {
                dataList.Add(item.Value);
            }
        }
        ResetListView(dataList, 0, SpecifiedPositionType.TOP);
    }

    public bool TypeResetEmptyCheck(PopupAvatarListView.AvatarType avatarType)
    {
        currentAvatarType_ = avatarType;
        List<NodeAvatarGridScrollData> dataList = new List<NodeAvatarGridScrollData>();
        foreach (var item in mDataDic)
        {
            if (item.Value.avatarType == avatarType)
            {
                dataList.Add(item.Value);
            }
        }
        ResetListView(dataList, 0, SpecifiedPositionType.TOP);
        // The grid is reset even when nothing matched; the return value is true exactly when the
        // shown list is empty.
        return dataList.Count == 0;
    }

    public void NowSelectReset()
    {
        // FindObjectsOfType searches the whole scene for active NodeAvatar objects, not only this
        // grid's cells, and hides each visible nowSelect marker it finds.
        NodeAvatar[] avatars = FindObjectsOfType<NodeAvatar>();
        foreach (NodeAvatar nodeAvatar in avatars)
        {
            if (nodeAvatar.nowSelect.activeSelf) 
            {
                nodeAvatar.nowSelect.SetActive(false);
            }
        }
    }
}
