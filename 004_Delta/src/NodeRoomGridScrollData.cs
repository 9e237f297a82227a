using UnityEngine;
using Delta.Network.Container;
using NORMEREL.ReuseScroll;

public class NodeRoomGridScrollData : GridScrollData
{
    /// <summary>
    /// 選択時のデリゲート
    /// </summary>
    public delegate void SelectCellDlg(int _index, NodeRoomGridScrollData _data);
    public SelectCellDlg mSelectCellDlg;

    /// <summary>
    /// ID
    /// </summary>
    public uint id { get; set; }
    
    /// <summary>
    /// ルーム情報
    /// </summary>
    public RoomInfo RoomInfo { get; set; }
}
