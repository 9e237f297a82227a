using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World.Housing
{
    /// <summary>
    /// ギミック　カーペット設置
    /// </summary>
    public class IW_HousingInterior_Carpet : IW_HousingInteriorBase
    {

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------


        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------

    }
}
