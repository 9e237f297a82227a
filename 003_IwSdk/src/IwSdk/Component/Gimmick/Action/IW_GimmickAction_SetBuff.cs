/*
 * Buff action that stores one unsigned master buff id, readable and writable through the mstBuffId
 * property, and reports the SetBuff type.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetBuff
	//
	//  @brief       ギミックアクション群の「バフ操作」操作コンポーネント
	//				　アバターのステータスを操作する

	public class IW_GimmickAction_SetBuff : IW_GimmickActionCluster
	{
		/// <summary>
		/// Being a uint, it cannot hold a negative id; 0 is the default.
		/// </summary>
		[SerializeField]	uint			mstBuffId_ = 0;

		public uint mstBuffId {
			get { return mstBuffId_; }
			set { mstBuffId_ = value; }
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetBuff;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
