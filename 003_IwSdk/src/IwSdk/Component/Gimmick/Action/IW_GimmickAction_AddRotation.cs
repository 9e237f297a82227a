/*
 * Describes an AddRotation gimmick action with one public rotation vector field. OnReset only
 * defers to the base class.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_AddRotation : IW_GimmickActionCluster
	{
		public Vector3 addRotateValue_;

		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.AddRotation;
		}

		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
