using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World.Housing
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
