/*
 * Grid scroll view of screen-share cells that also keeps an id-keyed dictionary of the rows passed
 * to Initialize, and Clear empties that dictionary again. UpdateImage and SetSelected act on the
 * live cells in mCellList, matching each cell's data id against the id they are given.
 */
using System.Collections.Generic;
using UnityEngine;
using NORMEREL.ReuseScroll;
using Delta.Ui.GameMenu;

public class ShareScreenGridScrollView : GridScrollView<NodeShareScreen, NodeShareScreenGridScrollData>
{
	public override void Initialize( List<NodeShareScreenGridScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT ) {

		foreach (var item in _dataList)
		{
			// A repeated id makes Dictionary.Add throw before base.Initialize runs, so Clear must
			// be called before initialising again.
			mDataDic.Add(item.id, item);
		}
		
		base.Initialize(_dataList, _selectIndex, _spType);		
	}

	public void Clear() {
		ClearListView();
		mDataDic.Clear();
	}

    //--------------------------------------------------------------
    // 変数
    Dictionary<uint, NodeShareScreenGridScrollData> mDataDic = new Dictionary<uint, NodeShareScreenGridScrollData>();
    //--------------------------------------------------------------
    /// <summary>
    /// IDからデータのインデックスを参照する
    /// </summary>
    /// <param name="_id">ID</param>
    /// <returns>存在すればIndex、存在しなければ-1</returns>
    private int GetIndexToID( uint _id ) {
        int count = mCellInfoList.Count;
        for (int i = 0; i < count; i++) {
            if (mCellInfoList[i].data.id == _id) {
                return i;
            }
        }
        return -1;
    }

    public void UpdateImage(uint id)
    {
		foreach (var cell in mCellList)
		{
            // Every cell whose data carries this id is refreshed, not only the first one.
            if(cell.data.id == id)
            {
                cell.UpdateImage();
            }
		}
    }

    public void SetSelected(uint id,bool value)
    {
        // Selection is exclusive: the matching cell gets value and every other cell is deselected,
        // so passing false clears them all.
        foreach (var cell in mCellList)
        {
            if (cell.data.id == id)
            {
                cell.SetSelected(value);
            }
            else
            {
                cell.SetSelected(false);
            }
        }
    }
}
