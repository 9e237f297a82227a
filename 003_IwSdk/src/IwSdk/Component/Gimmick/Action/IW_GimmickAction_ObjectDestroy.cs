/*
 * Action that reports the DestroyObject type and adds no settings of its own; its OnReset only
 * runs the base reset.
 */
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// オブジェクトを削除するアクション
    /// </summary>
    public class IW_GimmickAction_ObjectDestroy : IW_GimmickActionCluster
    { 
        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.DestroyObject;

        protected override void OnReset()
        {
            base.OnReset();
        }
    }

}
