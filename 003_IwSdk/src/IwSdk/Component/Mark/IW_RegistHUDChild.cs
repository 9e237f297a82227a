using UnityEngine;

namespace IwSdk.Component.Mark
{
    /// <summary>
    /// HUDの子オブジェクト（プレハブ含む）に登録する。Tag情報付き
    /// </summary>
    public class IW_RegistHUDChild : IW_GeneralTag
    {

    }
}
