/*
 * Target-avatar-camera action that stores one integer assignment, 0 by default, read and written
 * through TargetAssign, and reports the TargetAvatarCamera type.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_TargetAvatarCamera
	//
	//  @brief       ギミックアクション群の「対象アバターカメラ」操作コンポーネント

	public class IW_GimmickAction_TargetAvatarCamera : IW_GimmickActionCluster
	{
		/// <summary>
		/// Serialized, so a value set in the inspector is kept. The setter stores any int without
		/// checking it.
		/// </summary>
		[SerializeField]	int				targetAssign_ = 0;

		//-------------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------------
		public int TargetAssign
		{
			get { return targetAssign_; }
			set { targetAssign_ = value; }
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.TargetAvatarCamera;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
