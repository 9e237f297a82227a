/*
 * Holds one area-grid cell's data: an id, event area and ticket information, a selection callback,
 * and an optional list of nested entries of the same type.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Network.Container;
using NORMEREL.ReuseScroll;

public class NodeAreaGridScrollData : GridScrollData
{
    /// <summary>
    /// 選択時のデリゲート
    /// </summary>
    public delegate void SelectCellDlg(int _index, NodeAreaGridScrollData _data);
    public SelectCellDlg mSelectCellDlg;

    /// <summary>
    /// ID
    /// </summary>
    public uint id { get; set; }

    /// <summary>
    /// イベントエリア情報
    /// </summary>
    public EventAreaInfo eventAreaInfo { get; set; }

    /// <summary>
    /// イベントチケット情報
    /// </summary>
    public EventTicketInfo eventTicketInfo { get; set; }

    /// <summary>
    /// When non-empty, the room-uuid lookups in AreaGridScrollView search these nested entries
    /// instead of the entry's own eventAreaInfo.
    /// </summary>
    public List<NodeAreaGridScrollData> folderDatas;
}
