/*
 * Describes an ActivateObjectBundle gimmick action with a serialized assign number, an enable flag
 * and a repeat flag, all read-only from code. The size of its sync data depends on the object that
 * receives it.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Mark;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_ActivateObjectBundle : IW_GimmickActionCluster
    {
        [SerializeField]
        private int assign_;
        public int Assign
        {
            get
            {
                return assign_;
            }
        }

        [SerializeField]
        private bool isEnable_;
        public bool IsEnable
        {
            get
            {
                return isEnable_;
            }
        }

        [SerializeField]
        private bool isRepeat_;
        public bool IsRepeat 
        {
            get
            {
                return isRepeat_;
            }
        }
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.ActivateObjectBundle;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }

        // 受け取り先のオブジェクト数に応じた値を返したいもの
        public override int GetSynchroDataSize(GameObject receiver = null)
        {
            // With a receiver that carries IW_ActivateObjectBundleList, the size is one plus its
            // active target count, so three active targets give 4. With no receiver, or without
            // that component, the base class's fixed size for this action type is used.
            if (receiver != null && receiver.TryGetComponent<IW_ActivateObjectBundleList>(out var temp))
            {
                return (1 + temp.GetActiveTargetNum()) ;
            }
            return IW_GimmickActionCluster.GetSynchroDataSize(GetActionType());
        }
    }
}
