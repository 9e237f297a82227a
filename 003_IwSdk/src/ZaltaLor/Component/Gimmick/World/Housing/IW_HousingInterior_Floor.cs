using ZaltaLor.Common.Constant;
using UnityEngine;

namespace ZaltaLor.Component.Gimmick.World.Housing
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
