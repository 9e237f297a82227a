/*
 * Marks a gimmick action as the ActionControl type. Its settings are a serialized list of
 * IW_ActionControlElement entries that can be edited in the inspector.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action.Control;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// アクションの登録
    /// 要素で分かれている
    /// </summary>
    public class IW_GimmickAction_ActionControl : IW_GimmickActionCluster
    {
        [SerializeField] private List<IW_ActionControlElement> controlList_ = new List<IW_ActionControlElement>();

        /// <summary>
        /// Returns the same list instance, so changes made through it alter the serialized data.
        /// </summary>
        public List<IW_ActionControlElement> ControlList => controlList_;

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.ActionControl;
        }
        protected override void OnReset()
        {
            base.OnReset();
        }

    }
}
