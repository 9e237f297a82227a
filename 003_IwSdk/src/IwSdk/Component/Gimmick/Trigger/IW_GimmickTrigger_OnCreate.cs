/*
 * Marker trigger for running a gimmick when it is created; the class adds no state or behaviour of
 * its own, and its reset override only forwards to the base reset.
 */
namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　ギミック生成時
    /// </summary>
    public class IW_GimmickTrigger_OnCreate : IW_GimmickTriggerCluster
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
