/*
 * Marker trigger for a key release; it only stores the KeyCode in key_, and its reset forwards to
 * the base reset.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　コントロール入力
    /// </summary>
    public class IW_GimmickTrigger_OnKeyUp : IW_GimmickTriggerCluster
    {
        /// <summary>
        /// HideInInspector only hides it from the default inspector; being public, it is still
        /// serialized.
        /// </summary>
        [HideInInspector] public KeyCode key_;

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------


        protected override void OnReset()
        {
            base.OnReset();
        }
        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------

    }
}
