/*
 * Declares a gimmick action that carries a call kind and three serialized parameter arrays
 * (integers, floats and strings) for the code that reads this action. It reports itself as the
 * ProcedureCall type, and its reset only defers to the base class.
 */
using System;
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_ProcedureCall
	//
	//  @brief       ギミックアクション群の“ギミック手続き呼び出し”操作コンポーネント

	public class IW_GimmickAction_ProcedureCall : IW_GimmickActionCluster
	{
		/// <summary>
		/// None is 0 and the other members follow in declaration order, so TRIGGER_ACTION comes
		/// after Timeline_Resume.
		/// </summary>
		public enum CallMethod
		{
			None = 0,
			String,
			Timeline_Play,
			Timeline_Stop,
			Timeline_Pause,
			Timeline_Resume,
			// A further value the app uses.
			TRIGGER_ACTION,
		}

		/// <summary>
		/// Defaults to None, so a fresh component selects no call until one is chosen in the
		/// inspector.
		/// </summary>
		[SerializeField] public CallMethod method = CallMethod.None;
		[SerializeField] public int[] parameterInteger;
		[SerializeField] public float[] parameterFloat;
		[SerializeField] public string[] parameterString;

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.ProcedureCall;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
