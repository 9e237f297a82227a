/*
 * Returns the string at the index held by an int flag, without changing the flag. On Awake and
 * after InitTextSequence, it gives the flow control one comparison built from the list length, so
 * that check follows the number of texts. The flag position is looked up by name and cached once
 * found.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IwSdk.Common;
using IwSdk.Core;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Action.Control;
using System;

namespace IwSdk.Component.Utility.ActionHelper
{
	public class IW_TextActionStringSetter : MonoBehaviour
	{
        public delegate void makeSentenceDelegate(IW_TextActionStringSetter rThis);

        [SerializeField] IW_ValueCheckFlagStore flag_;		// 対象のフラグ
        [SerializeField] string flagName_ = "";             // 対象のフラグ名
        [SerializeField] IW_GimmickAction_SetText target_;	// テキストセット先
		[SerializeField] IW_ActionControlElement_Flag_Flow flowControl_;	// フロー操作
		[SerializeField] [TextArea(1, 3)] private List<string> textList_ = new List<string>();	// テキスト

        public makeSentenceDelegate MakeSentenceDelegate { get; set; }  // 文章構成デリゲード

        /// <summary>
        /// -1 until the name lookup succeeds; later calls retry the lookup while it stays -1.
        /// </summary>
        private int flagAssign = -1;

		// 起動時処理
		private void Awake()
		{
			MakeFlagCompareData();
        }

		/// <summary>
		/// Builds a single Int comparison against flag position 0, using Lesser with the text
		/// count, e.g. 3 texts give a compare value of 3; without flowControl_ nothing is set.
		/// </summary>
		private void MakeFlagCompareData()
		{
			if (flowControl_ != null)
			{
				var data = new IW_ValueCheckBase.CompareData[1];
				var work = new IW_ValueCheckBase.CompareData();
				work.checkTarget_ = IW_ValueCheckBase.CheckTarget.Int;
				work.checkFlagAssign_ = 0;
				work.operate_ = IW_ValueCheckBase.Compare.Lesser;
				work.compareInt_ = textList_.Count;
				data[0] = work;
				flowControl_.SetCompareData(data);
			}
		}

        private void SearchFlagAssign()
        {
            // フラグ検索のみ行います
            if (flagAssign < 0 && flag_ != null && !String.IsNullOrEmpty(flagName_))
            {
                flagAssign = flag_.GetIntFlagAssignByName(flagName_);
            }
        }

		// パラメーターの初期化
		public void InitTextSequence(string[] textList)
		{
			SearchFlagAssign();
			if (flag_ != null && flagAssign >= 0)
			{
				// The comparison is rebuilt because its value is the list length, which just
				// changed.
				textList_ = new List<string>(textList);
				MakeFlagCompareData();
			}
		}

		// 文字列の取得
		public string GetString()
		{
			SearchFlagAssign();
			int nFlag;
			// 見つけたリストを渡す
			if (flag_ != null && flag_.GetInt(out nFlag, flagAssign) && 0<=nFlag && nFlag<textList_.Count)
			{
				return textList_[nFlag];
			}
			// Empty string when the flag can't be read or the index is outside the list, e.g. flag
			// 3 with 3 texts.
			return "";
		}

	}

}
