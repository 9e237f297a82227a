/*
 * SetActive action that holds a repeat flag, an enable flag and an integer list, which other code
 * can read or swap through ActiveList. It reports the SetActive type.
 */
using System.Collections.Generic;

using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetActive
	//
	//  @brief       ギミックアクション群の「対象オブジェクトのアクティブ操作」操作コンポーネント
	//               発動ギミックの受信者の「SetActive」を操作
	//               受信者ではない対象オブジェクトを操作したい場合は｢その他オブジェクト｣に対象をセットする

	public class IW_GimmickAction_SetActive : IW_GimmickActionCluster
	{
		//メンバ変数
		public bool					isRepeate_	= false;
		public bool					isEnable_	= false;
		/// <summary>
		/// Starts null and is never created here, so readers must handle null until a caller
		/// assigns a list through ActiveList.
		/// </summary>
		List<int>					activeList_ = null;

		public List<int> ActiveList
		{
			get{ return activeList_; }
			set{ activeList_ = value; }
		}

		//=============================================================================
		//	アクション種類を取得
		//=============================================================================
		public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.SetActive;  }

		//-------------------------------------------------------------------
		protected override void OnReset()
		{

		}
	}
}
