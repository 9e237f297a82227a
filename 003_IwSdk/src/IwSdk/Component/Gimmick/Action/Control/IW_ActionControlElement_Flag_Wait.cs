/*
 * Element holding a flag store, an And/Or mode and a comparison list, the same inputs CheckFlag
 * takes, and reporting the Flag_Wait control type. Unlike the Flag_Flow element, it has no target
 * cluster and no setter for its comparisons.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using UnityEngine;
using static IwSdk.Component.Gimmick.Trigger.ValueCheck.IW_ValueCheckBase;

namespace IwSdk.Component.Gimmick.Action.Control
{
    public class IW_ActionControlElement_Flag_Wait : IW_ActionControlElement
    {
        [SerializeField]
        IW_ValueCheckFlagStore flag_;
        [SerializeField]
        AndOr andOr_;
        [SerializeField]
        CompareData[] compareData_;

        public IW_ValueCheckFlagStore Flag { get => flag_; }
        public AndOr GetAndOr()
        {
            return andOr_;
        }

        public CompareData[] CompareData { get => compareData_; }

        public override IW_ActionControlType GetControlType()
        {
            return IW_ActionControlType.Flag_Wait;
        }
    }
}
