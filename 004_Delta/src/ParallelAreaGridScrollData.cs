/*
 * Holds the data behind one parallel-area grid cell: an id, the event area info, a ticket URL
 * string, and a callback that receives the cell index and this data.
 */
using NORMEREL.ReuseScroll;
using Delta.Network.Container;

public class ParallelAreaGridScrollData : GridScrollData {

	//--------------------------------------------------------------
	// 変数

	/// <summary> 更新処理通知デリゲート </summary>
	public SelectCellDlg	mSelectCellDlg;

	//--------------------------------------------------------------
	// プロパティ

	public uint				id { get; set; }

    public EventAreaInfo eventAreaInfo { get; set; }

    /// <summary> デリゲート </summary>
    public delegate void SelectCellDlg( int _index, ParallelAreaGridScrollData _data );
	
    public string ticketUrl;
}
