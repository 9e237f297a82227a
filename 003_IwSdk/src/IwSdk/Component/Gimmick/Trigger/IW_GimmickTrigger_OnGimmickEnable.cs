/*
 * Marker trigger for running a gimmick when its display is switched on; the class adds no state or
 * behaviour of its own, and its reset override only forwards to the base reset.
 */
namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　ギミック表示ON
    /// </summary>
    public class IW_GimmickTrigger_OnGimmickEnable : IW_GimmickTriggerCluster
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
