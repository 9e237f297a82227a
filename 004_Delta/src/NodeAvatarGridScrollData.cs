/*
 * Holds one avatar cell's data: the id that AvatarGridScrollView uses as its dictionary key,
 * avatar info, the avatarType its filters compare against, an available flag that defaults to
 * true, a guestDisabled flag that defaults to false, and a selection callback.
 */
using UnityEngine;
using Delta.Network.Container;
using NORMEREL.ReuseScroll;
using Delta.Ui.GameMenu;

public class NodeAvatarGridScrollData : GridScrollData
{
    /// <summary>
    /// 選択時のデリゲート
    /// </summary>
    public delegate void SelectCellDlg(int _index, NodeAvatarGridScrollData _data);
    public SelectCellDlg mSelectCellDlg;

    /// <summary>
    /// ID
    /// </summary>
    public uint id { get; set; }
    
    /// <summary>
    /// アバター情報
    /// アバターIDとアタッチメントIDの組み合わせ
    /// </summary>
    public AvatarInfo avatarInfo { get; set; }

    public bool available = true;

    public PopupAvatarListView.AvatarType avatarType;
    public bool guestDisabled = false;
}
