/*
 * Marker trigger for running a gimmick on interaction; the class adds no state or behaviour of its
 * own, and its reset override only forwards to the base reset.
 */
namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　インタラクト時に実行
    /// </summary>
    public class IW_GimmickTrigger_OnInteract : IW_GimmickTriggerCluster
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
