/*
 * Marker trigger for a gimmick that starts on its own; it holds no logic beyond a settable
 * AlreadyExec flag and a reset that only runs the base reset.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　オートでスタート
    /// （初期設定のトリガーなので、Reset時は何もしない）
    /// </summary>
    public class IW_GimmickTrigger_OnAuto : IW_GimmickTriggerCluster
    {
        /// <summary>
        /// Defaults to false; nothing in this class changes it.
        /// </summary>
        public bool AlreadyExec { get; set; }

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
