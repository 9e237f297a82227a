/*
 * Each Execute shows the next string of a list. An int flag in a flag store holds the index, the
 * matching string goes to a SetText action, and the flag is then advanced by one. InitTextSequence
 * swaps in a new list and resets the flag to 0.
 */
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Common;
using IwSdk.Core;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using IwSdk.Component.Gimmick.Action;

namespace IwSdk.Component.Utility.ActionHelper
{
	public class IW_TextActionSetter : IW_LocalExecuteComponentBase
	{
		[SerializeField] private IW_ValueCheckFlagStore flag_;		// 対象のフラグ
		[SerializeField] private string flagName_ = "";				// 対象のフラグ位置
		[SerializeField] private IW_GimmickAction_SetText target_;	// テキストセット先
		[SerializeField] [TextArea(1, 3)] private List<string> textList_ = new List<string>();	// テキスト

		/// <summary>
		/// Flag position looked up by name on first use and cached; it stays -1 while the lookup
		/// has not succeeded.
		/// </summary>
		private int flagAssign = -1;

		override public void Execute()
		{
			SearchFlagAssign();
				
			int nFlag;
			// Example: with texts "A" and "B" and flag 0, this sets "A" and flag 1, then "B" and
			// flag 2; after that the index is out of range and nothing changes.
			if (flag_ != null && target_ != null && flag_.GetInt(out nFlag, flagAssign) && nFlag>=0 && textList_.Count > nFlag)
			{
				target_.text_ = textList_[nFlag];
				flag_.SetImmidiateInt(nFlag + 1, flagAssign);
			}
		}

        private void SearchFlagAssign()
        {
            // フラグ検索のみ行います
            if (flagAssign < 0 && flag_ != null && !string.IsNullOrEmpty(flagName_))
            {
                flagAssign = flag_.GetIntFlagAssignByName(flagName_);
            }
        }

        // パラメーターの初期化
        public void InitTextSequence(string[] textList)
		{
            SearchFlagAssign();
			// When the flag cannot be found, the list is not replaced either.
			if (flag_ != null && flagAssign >= 0)
			{
				textList_ = new List<string>(textList);
				flag_.SetImmidiateInt(0, flagAssign);
			}
		}
	}

}
