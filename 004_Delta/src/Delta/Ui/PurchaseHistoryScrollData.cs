/*
 * Carries one purchase history record for the grid, along with the click callback that the scroll
 * view attaches in Initialize.
 */
using NORMEREL.ReuseScroll;

namespace Delta.Ui
{
    [System.Serializable]
	public class PurchaseHistoryScrollData : GridScrollData
    {
		public delegate void OnClick(int index, PurchaseHistoryScrollData data);
		public PurchaseHistoryData mMaster;
		public OnClick ClickEvent;

		public PurchaseHistoryScrollData(PurchaseHistoryData data)
		{
			mMaster = data;
		}
	}
}
