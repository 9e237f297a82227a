using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　トリガー無し
    /// </summary>
    public class IW_GimmickTrigger_None : IW_GimmickTriggerCluster
    {

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------

    }
}
