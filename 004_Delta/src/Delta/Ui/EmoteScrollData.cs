/*
 * Carries one emote entry for the scroll grid: its master record, its bookmark state, and the
 * bookmark and click callbacks that the scroll view attaches to every entry in Initialize.
 */
using NORMEREL.ReuseScroll;
using Delta.Avatar.Emote;

namespace Delta.Ui
{
    [System.Serializable]
	public class EmoteScrollData : GridScrollData
	{
		public EmoteData mMaster;
		public bool mIsBookmark;

		/// <summary>
		/// The bool result tells the cell whether to keep its toggle; false makes it revert.
		/// </summary>
		public delegate bool OnBookmerk(int index, EmoteScrollData data);
		public delegate void OnClick(int index, EmoteScrollData data);
		public OnBookmerk BookmerkEvent;
		public OnClick ClickEvent;

		public EmoteScrollData(EmoteData emote, bool isBookmark)
		{
			mMaster = emote;
			mIsBookmark = isBookmark;
		}
	}
}
