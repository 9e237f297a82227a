using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World.Housing
{
    /// <summary>
    /// ギミック　座布団
    /// </summary>
    public class IW_HousingInterior_TableTop : IW_HousingInteriorBase
    {

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------


        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------

    }
}
