/*
 * Describes an AddPos gimmick action whose public fields hold an offset vector and the isWorld_
 * flag. OnReset only defers to the base class.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_AddPos : IW_GimmickActionCluster
	{
		public Vector3 addPosValue_;

		public bool isWorld_;
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.AddPos;
		}

		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
