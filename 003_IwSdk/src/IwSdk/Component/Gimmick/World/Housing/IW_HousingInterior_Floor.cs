using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World.Housing
{
    /// <summary>
    /// ギミック　床面
    /// </summary>
    public class IW_HousingInterior_Floor : IW_HousingInteriorBase
    {

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------


        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------

    }
}
