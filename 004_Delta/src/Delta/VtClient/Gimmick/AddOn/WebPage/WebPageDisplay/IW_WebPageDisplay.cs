/*
 * Gimmick that holds a list of URLs and the mesh renderers to show them on, plus a shown flag and
 * a URL index that other code sets through SetCurrentDisplay. On reset it empties both lists. It
 * then builds a connection trigger cluster with a web-page-display action that registers this
 * object as a receiver, stopping quietly at any null step in that chain.
 */
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;

namespace Delta.VtClient.Gimmick.AddOn.WebPage.WebPageDisplay
{
	public class IW_WebPageDisplay : IW_GimmickBase
	{
		[SerializeField]
		private List<IW_WebPageDisplay.WebPageDisplayTargetData> displayTargetList_ = new List<IW_WebPageDisplay.WebPageDisplayTargetData>();

		[SerializeField]
		private List<string> URLList_ = new List<string>();

		private bool isDisplayed_ = false;

		private int currentAssign_ = 0;

		public List<string> URLList
		{
			get
			{
				return this.URLList_;
			}
		}

		/// <summary>
		/// Sets url to an empty string first, so it is defined even when the method returns false.
		/// For example, with two URLs, index 2 or -1 returns false.
		/// </summary>
		public bool GetURL( int index, ref string url )
		{
			url = "";
			bool result;
			if ( index < 0 || this.URLList_.Count <= index )
			{
				result = false;
			}
			else
			{
				url = this.URLList_[ index ];
				result = true;
			}
			return result;
		}
		
		public int MaxURLNum()
		{
			return this.URLList_.Count;
		}

		/// <summary>
		/// Returns the stored list, not a copy.
		/// </summary>
		public List<WebPageDisplayTargetData> GetDisplayTargetList()
		{
			return this.displayTargetList_;
		}

		public void SetCurrentDisplay( bool display, int urlAssign )
		{
			this.isDisplayed_ = display;
			this.currentAssign_ = urlAssign;
		}

		public bool IsDisplayed()
		{
			return this.isDisplayed_;
		}
		
		public int CurrentAssign()
		{
			return this.currentAssign_;
		}

		protected override void OnReset()
		{
			base.OnReset();
			// URLList_ is cleared in place, but displayTargetList_ is replaced with a new list. A
			// reference taken earlier from URLList sees the clear, while one taken from
			// GetDisplayTargetList still holds the old entries.
			this.URLList_.Clear();
			this.displayTargetList_ = new List<WebPageDisplayTargetData>();
			GameObject triggerObject = base.MakeTriggerCluster( IW_GimmickTriggerType.TRIGGER_CONNECTION, true );
			if ( triggerObject != null )
			{
				IW_GimmickTriggerCluster triggerCluster = triggerObject.GetComponent<IW_GimmickTriggerCluster>();
				if ( triggerCluster != null )
				{
					IW_GimmickActionCluster gimmickActionCluster = triggerCluster.MakeActionCluster( IW_GimmickActionType.WEBPAGE_DISPLAY, true );
					if ( gimmickActionCluster != null )
					{
						IW_GimmickAction_WebPageDisplay webPageAction = gimmickActionCluster.GetComponent<IW_GimmickAction_WebPageDisplay>();
						if ( webPageAction != null )
						{
							webPageAction.AddReceiver( base.gameObject );
						}
					}
				}
			}
		}

		[System.Serializable]
		public class WebPageDisplayTargetData
		{
			[SerializeField]
			public MeshRenderer displayMesh_;
		}
	}
}
