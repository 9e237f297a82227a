using ZaltaLor.Common.Constant;
using UnityEngine;

namespace ZaltaLor.Component.Gimmick.World.Housing
{
    /// <summary>
    /// ギミック　壁面
    /// </summary>
    public class IW_HousingInterior_Wall : IW_HousingInteriorBase
    {

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------


        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------

    }
}
