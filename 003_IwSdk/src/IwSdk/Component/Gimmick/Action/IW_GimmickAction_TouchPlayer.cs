/*
 * Touch-player action that adds nothing to its base except its action type.
 */
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_TouchPlayer : IW_GimmickActionCluster
    {
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.TouchPlayer;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
