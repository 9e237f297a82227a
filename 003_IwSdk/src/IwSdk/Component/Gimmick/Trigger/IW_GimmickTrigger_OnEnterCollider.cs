/*
 * Stores settings for collider-contact triggering: a public layer mask, a late-judge flag reported
 * by IsLateJudge, and a reset that logs a warning when the object FindGimmickBaseAttached returns
 * has no Rigidbody.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　アタッチしたコライダでobject_に触れたら実行起動
    /// </summary>
    public class IW_GimmickTrigger_OnEnterCollider : IW_GimmickTriggerCluster
    {
        public LayerMask targetLayer_;

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------
        public override bool IsLateJudge()
        {
            return lateJudge_;
        }

        protected override void OnReset()
        {
            base.OnReset();

            // When no object is found, nothing is checked or logged.
            GameObject trigger = FindGimmickBaseAttached(transform);
            if (trigger != null && trigger.GetComponent<Rigidbody>() == null)
            {
                Debug.LogWarning("Rigidbodyがアタッチされていません");
            }
        }
        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------
        [SerializeField] bool lateJudge_ = false;
    }
}
