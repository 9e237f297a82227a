/*
 * Holds the data behind one ticket grid cell: an id, the event ticket info and ticket type, and a
 * callback that receives the cell index and this data.
 */
using NORMEREL.ReuseScroll;
using Delta.Network.Container;

public class NodeTicketGridScrollData : GridScrollData {

	//--------------------------------------------------------------
	// 変数

	/// <summary> 更新処理通知デリゲート </summary>
	public SelectCellDlg	mSelectCellDlg;

	//--------------------------------------------------------------
	// プロパティ

    public uint id { get; set; }
    public EventTicketInfo eventTicketInfo { get; set; }
    public Delta.Network.Container.EventTicketType eventTicketType;

    /// <summary> デリゲート </summary>
    public delegate void SelectCellDlg( int _index, NodeTicketGridScrollData _data );
}
