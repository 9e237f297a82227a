/*
 * Holds one share-screen cell's data: an id, a list of capture entries, a selected flag, and a
 * selection callback field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;
using Delta.Ui.Common;

public class NodeShareScreenGridScrollData : GridScrollData
{
    /// <summary>
    /// 選択時のデリゲート
    /// </summary>
    public delegate void SelectCellDlg(int _index, NodeShareScreenGridScrollData _data);
    public SelectCellDlg mSelectCellDlg;

    public uint id { get; set; }
    public List<SetupShareScreenPopup.CaptureInfo> captureInfos;
    public bool selected;
}
