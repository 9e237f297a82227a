/*
 * Element holding the inputs of a flag-based branch: the flag store, the And/Or mode and the
 * comparisons that the base class's CheckFlag evaluates. It also holds the cluster toElement_,
 * whose position in an action array GetGotoAssign can find.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action.Control
{
    public class IW_ActionControlElement_Flag_Flow : IW_ActionControlElement
    {
        [SerializeField]
        IW_ValueCheckFlagStore flag_;
        [SerializeField]
        IW_ValueCheckBase.AndOr andOr_;
        [SerializeField]
        IW_ValueCheckBase.CompareData[] compareData_;
        [SerializeField]
        IW_GimmickActionCluster toElement_;


        public override IW_ActionControlType GetControlType()
        {
            return IW_ActionControlType.Flag_Flow;
        }

        public IW_ValueCheckFlagStore Flag { get => flag_; }
        public IW_ValueCheckBase.AndOr GetAndOr()
        {
            return andOr_;
        }

        public IW_ValueCheckBase.CompareData[] CompareData { get => compareData_; }
        /// <summary>
        /// Stores the given array itself rather than a copy, so later changes the caller makes to
        /// it show through CompareData.
        /// </summary>
        public void SetCompareData(IW_ValueCheckBase.CompareData[] cmp)
        {
            compareData_ = cmp;
        }
        public IW_GimmickActionCluster ToElement { get => toElement_; }
    }
}
