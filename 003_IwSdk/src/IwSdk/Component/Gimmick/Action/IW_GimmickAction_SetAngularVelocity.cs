/*
 * Angular-velocity action that stores an add flag, a direction vector, a power and a maximum.
 * Reset restores these to false, zero, 1 and 7. It answers true to the base class's
 * IsExtraReceiverAction query.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetAngularVelocity
	//
	//  @brief       ギミックアクション群の「	剛体に対して回転を与える」操作コンポーネント
	//               発動ギミックの受信者の｢Rigidoby.angularVelocity｣を操作

	public class IW_GimmickAction_SetAngularVelocity : IW_GimmickActionCluster
	{
		//メンバ変数
		[SerializeField]	public bool					isAngularAdd	= false;
		[SerializeField]	public Vector3				setAnglerData	= Vector3.zero;
		[SerializeField]	public float				setPower		= 0.0f;
		[SerializeField]	public float				setAngularMax	= 0.0f;

		//=============================================================================
		//	リセットメソッド
		//=============================================================================
		protected override void OnReset()
		{
			base.OnReset();

			isAngularAdd = false;
			setAnglerData = Vector3.zero;
			// The reset defaults differ from the field initializers: power becomes 1 and the
			// maximum becomes 7, though both are 0 on a freshly added component.
			setPower = 1.0f;
			setAngularMax = 7.0f; 
		}
		//=============================================================================
		//	アクション種類を取得
		//=============================================================================
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetAngularVelocity; 
		}
		//=============================================================================
		//	固有のレシーバーを所有するか
		//=============================================================================
		public override bool IsExtraReceiverAction()
		{
			// This is a constant true for every instance of this action.
			return true;
		}
	}
}
