/*
 * Grid scroll view that pairs NodeParallelArea cells with ParallelAreaGridScrollData. Initialize
 * passes its arguments unchanged to the base class, and Clear only calls ClearListView.
 */
using System.Collections.Generic;
using NORMEREL.ReuseScroll;
using Delta.Ui.GameMenu;

public class ParallelAreaGridScrollView : GridScrollView<NodeParallelArea, ParallelAreaGridScrollData>
{
	public override void Initialize( List<ParallelAreaGridScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT ) {
		base.Initialize(_dataList, _selectIndex, _spType);
	}

	public void Clear() {
		ClearListView();
	}
}
