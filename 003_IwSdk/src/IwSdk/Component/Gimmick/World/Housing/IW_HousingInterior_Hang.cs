using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World.Housing
{
    /// <summary>
    /// ギミック　ハンガー　ポスターなど
    /// </summary>
    public class IW_HousingInterior_Hang : IW_HousingInteriorBase
    {

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------


        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------

    }
}
