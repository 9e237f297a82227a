/*
 * Animator-speed action that stores one speed value. The field starts at 0, but OnReset sets it to
 * 1.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.Gimmick.Util;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetAnimatorSpeed
	//
	//  @brief       ギミックアクション群「animation再生操作」操作コンポーネント

	public class IW_GimmickAction_SetAnimatorSpeed : IW_GimmickActionCluster
	{
		[SerializeField]	public float				setSpeed_ = 0.0f;

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetAnimatorSpeed;
		}
		protected override void OnReset()
		{
			base.OnReset();

			// This runs after the base reset, so 1 is what remains even if the base touched this
			// field.
			setSpeed_ = 1.0f;
		}
	}
}
