/*
 * Lists every entry of FixedPhraseData.fixedPhraseList as a grid row. Each entry's label, title
 * and profile indices are resolved into strings from the matching lists. Choosing a row passes the
 * resolved info to the parent RoomCreatePopup through SetFixedPhraseInfo and closes, so
 * popupParent must be set before a row is clicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NORMEREL.ReuseScroll;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class SelectFixedPhrasePopup : PopupBase
	{

		[SerializeField]
		private SelectFixedPhraseGridScrollView gridScroll;

		private RoomCreatePopup popupParent_;

		public RoomCreatePopup popupParent
		{
			get
			{
				return popupParent_;
			}
			set
			{
				popupParent_ = value;
			}
		}

		public void Initialize()
		{
			if (gridScroll != null)
			{
				var list = new List<SelectFixedPhraseGridScrollData>();
				foreach (var tmp in FixedPhraseData.Instance.fixedPhraseList)
				{
					var data = new SelectFixedPhraseGridScrollData();
					//カスタムデータ系はidが-1となっているため、判定
					if(tmp.id < 0)
					{
						data.info.id = 0;
						data.info.label = FixedPhraseData.Instance.labelList[tmp.labelIndex];
						data.info.title = "";
						data.info.profile = "";
						data.info.maxJoin = tmp.maxJoin;
						data.info.minJoin = tmp.minJoin;
						data.selectFunc = new Action<SelectFixedPhraseGridScrollData>(OnSelect);
						list.Add(data);
						// Skipping the regular path means titleIndex and profileIndex are never
						// used to index a list for these entries.
						continue;
					}
					
					data.info.id = tmp.id;
					data.info.label = FixedPhraseData.Instance.labelList[tmp.labelIndex];
					data.info.title = FixedPhraseData.Instance.titleList[tmp.titleIndex];
					data.info.profile = FixedPhraseData.Instance.profileList[tmp.profileIndex];
					data.info.maxJoin = tmp.maxJoin;
					data.info.minJoin = tmp.minJoin;
					data.selectFunc = new Action<SelectFixedPhraseGridScrollData>(OnSelect);
					list.Add(data);
				}

				gridScroll.Initialize(
					list,
					0,
					GridScrollView<SelectFixedPhraseGridScrollCell, SelectFixedPhraseGridScrollData>.SpecifiedPositionType.FIT
				);
			}
		}


		public void OnSelect(SelectFixedPhraseGridScrollData data)
		{
			popupParent.SetFixedPhraseInfo(data.info);
			Close();
		}

		public void Cancel()
		{
			Close();
		}
	}
}
