/*
 * Marker trigger for running a gimmick when it is dropped; the class adds no state or behaviour of
 * its own, and its reset override only forwards to the base reset.
 */
namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　ギミックを落とした時に実行
    /// </summary>
    public class IW_GimmickTrigger_OnDropOff : IW_GimmickTriggerCluster
    {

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
