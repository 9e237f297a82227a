/*
 * Describes an AmbientLight gimmick action holding an HDR colour without alpha and a use flag. On
 * reset it registers the enclosing gimmick object as its receiver.
 */
using IwSdk.Common.Constant;
using IwSdk.Core;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_AmbientLight : IW_GimmickActionCluster
    {
        [SerializeField]
        [ColorUsageAttribute(false, true)]
        public Color color_ = Color.black;

        [SerializeField]
        public bool useColor_;

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.AmbientLight;
        }
        protected override void OnReset()
        {
            base.OnReset();
            // The lookup covers this object and inactive ancestors. If no IW_GimmickBase is found,
            // index is null and the next line throws.
            var index = GetComponentInParent<IW_GimmickBase>(true);
            AddReceiver(index.gameObject);
        }
    }
}
