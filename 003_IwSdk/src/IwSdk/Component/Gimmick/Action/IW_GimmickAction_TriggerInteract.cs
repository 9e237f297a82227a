/*
 * Interact action data carrying a list of IW_GimmickBase.LaunthParameter entries used as
 * overrides.
 */
using IwSdk.Common.Constant;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_TriggerInteract : IW_GimmickActionCluster
    {
        [SerializeField]
        List<IW_GimmickBase.LaunthParameter> overrideParameter_ = new List<IW_GimmickBase.LaunthParameter>();
        public List<IW_GimmickBase.LaunthParameter> OverrideParameter => overrideParameter_;
        /// <summary>
        /// Keeps the passed list itself, not a copy, so the caller's later edits show through
        /// OverrideParameter. Passing null leaves OverrideParameter null.
        /// </summary>
        public void SetOverrideParameter(List<IW_GimmickBase.LaunthParameter> parameters)
        {
            overrideParameter_ = parameters;
        }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.TriggerInteract;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
