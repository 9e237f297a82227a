/*
 * Describes a gimmick action that sets a named int Animator parameter. Reset sets the name to
 * empty and the value to zero.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_AnimatorParamInt : IW_GimmickActionCluster
	{
		[SerializeField]
		public string setParamName_ = "";
		// なんかいじらない限りはこっちで…
		[SerializeField]
		public int setParam_;
        public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetAnimatorParameterInt;
		}
		protected override void OnReset()
		{
			base.OnReset();
			setParamName_ = "";
			setParam_ = 0;
		}
	}
}
