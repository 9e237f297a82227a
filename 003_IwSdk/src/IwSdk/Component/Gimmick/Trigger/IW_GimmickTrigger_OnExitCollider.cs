/*
 * Stores settings for collider-exit triggering: a public layer mask and a late-judge flag reported
 * by IsLateJudge.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　アタッチしたコライダでobject_に触れたら実行起動
    /// </summary>
    public class IW_GimmickTrigger_OnExitCollider : IW_GimmickTriggerCluster
    {
        public LayerMask targetLayer_;

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------
        public override bool IsLateJudge()
        {
            return lateJudge_;
        }

        /// <summary>
        /// Does not call base.OnReset and, unlike the enter trigger, runs no Rigidbody check.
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
