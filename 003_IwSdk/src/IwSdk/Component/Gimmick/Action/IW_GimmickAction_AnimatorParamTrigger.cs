/*
 * Describes a gimmick action that fires a named Animator trigger parameter. Its only setting is
 * that name, which reset empties.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_AnimatorParamTrigger : IW_GimmickActionCluster
    {
        [SerializeField]
        public string setParamName_ = "";
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SetAnimatorParameterTrigger;
        }
        protected override void OnReset()
        {
            base.OnReset();
            setParamName_ = "";
        }
    }
}
