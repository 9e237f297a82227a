/*
 * Configuration-only trigger: IsLateJudge returns the inspector flag lateJudge_, and the reset is
 * empty.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　アタッチしたコライダで主権アバターが触れたら実行起動
    /// </summary>
    public class IW_GimmickTrigger_OnColliderEnterAvatar : IW_GimmickTriggerCluster
    {

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------
        public override bool IsLateJudge()
        {
            return lateJudge_;
        }

        /// <summary>
        /// base.OnReset is not called, so the base reset work is skipped for this trigger.
        /// </summary>
        protected override void OnReset()
        {
        }

        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------
        [SerializeField] bool lateJudge_ = false;

    }
}
