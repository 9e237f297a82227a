/*
 * Describes a gimmick action that sets a named bool Animator parameter, with a value and a
 * switching_ flag. Reset clears the name and the value.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_AnimatorParamBool : IW_GimmickActionCluster
    {
        [SerializeField]
        public string setParamName_ = "";
        // なんかいじらない限りはこっちで…
        [SerializeField]
        public bool setParam_;
        [SerializeField]
        public bool switching_;
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SetAnimatorParameterBool;
        }
        protected override void OnReset()
        {
            base.OnReset();
            setParamName_ = "";
            // switching_ keeps its value through the reset.
            setParam_ = false;
        }
    }
}
