/*
 * Action that reports the OnTimer type and pairs with an IW_GimmickTrigger_OnTimer on the same
 * GameObject. TriggerOnTimer looks up that trigger and caches it, and IsOnTimerTrigger reports
 * whether one exists. OnReset registers the enclosing gimmick base as a receiver.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Trigger;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_OnTimer : IW_GimmickActionCluster
    {
        /// <summary>
        /// Filled on first access from the IW_GimmickTrigger_OnTimer component on the same object.
        /// </summary>
        private IW_GimmickTrigger_OnTimer triggerOnTimer_;

        /// <summary>
        /// 同オブジェクトのIW_GimmickTrigger_OnTimer系のコンポーネントを取得
        /// </summary>
        public IW_GimmickTrigger_OnTimer TriggerOnTimer { get => triggerOnTimer_ != null ? triggerOnTimer_ : (triggerOnTimer_ = GetComponent<IW_GimmickTrigger_OnTimer>()); }

        /// <summary>
        /// 同オブジェクトにトリガーが設定されているかどうか
        /// </summary>
        public bool IsOnTimerTrigger{ get => TriggerOnTimer != null; }


        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.OnTimer;
        protected override void OnReset()
        {
            base.OnReset();

            IW_GimmickBase g = GetComponentInParent<IW_GimmickBase>(true);  //自分が所属するGimmickBaseを装着したオブジェクトを返す
            if(g != null)AddReceiver(g.gameObject);
        }
    }
}
