/*
 * Teleport action data. Through settingType it chooses between a single transform, direct position
 * and rotation values, or a list of transforms.
 */
using IwSdk.Common.Constant;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_TeleportPlayer : IW_GimmickActionCluster
    {
        public enum SettingType
        {
            Transform,
            DirectValue,
            TransformList,
            // The same values under the names the app uses.
            TRANSFORM = Transform, TRANSFORM_DIRECT = DirectValue,
        }
        public SettingType settingType;

        [SerializeField]
        public List<Transform> transformList_ = new List<Transform>();
        [SerializeField]
        public Transform transform_;
        [SerializeField]
        public Vector3 position_;
        [SerializeField]
        public Vector3 rotation_;

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.TeleportPlayer;
        }

        protected override void OnReset()
        {
            base.OnReset();
            // The true argument lets the search also find an inactive IW_GimmickBase. The search
            // starts at this object itself, and when nothing is found no receiver is added.
            IW_GimmickBase gimmickBase = transform.GetComponentInParent<IW_GimmickBase>(true);
            if (gimmickBase != null)
            {
                AddReceiver(gimmickBase.gameObject);
            }
        }
    }
}
