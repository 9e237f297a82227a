/*
 * Try-on action data holding one serialized string, binaryCode_. The BinaryCode property reads and
 * replaces it without any checks.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_TryOnAvatar : IW_GimmickActionCluster
    {
        [SerializeField]
        private string binaryCode_;
        public string BinaryCode { get => binaryCode_; set => binaryCode_ = value; }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.TryOnAvatar;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
