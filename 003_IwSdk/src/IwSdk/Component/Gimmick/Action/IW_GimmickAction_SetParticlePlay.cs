/*
 * Particle action that stores one play flag, false by default, for the code that consumes it, and
 * reports the SetParticlePlay type.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetParticlePlay
	//
	//  @brief       ギミックアクション群の「particle操作」操作コンポーネント
	//               受信者のparticleSystemを操作

	public class IW_GimmickAction_SetParticlePlay : IW_GimmickActionCluster
	{
		/// <summary>
		/// This field is public and serialized, and no member here reads or writes it.
		/// </summary>
		[SerializeField]	public bool				play_ = false;

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetParticlePlay;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
