/*
 * Housing-interior action with public master IDs and pattern numbers for the floor, walls and
 * lighting, all defaulting to 0. It reports HousingInterior and does nothing extra on reset.
 */
using IwSdk.Common.Constant;
using IwSdk.WebAPI;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  //! サーバー情報
  public class IW_GimmickAction_HousingInterior : IW_GimmickActionCluster
  {
    //! 床データのマスターID
    [SerializeField] public int floorMasterId;
    //! 壁のマスターID
    [SerializeField] public int wallMasterId;
    //! 照明のマスターID
    [SerializeField] public int lightMasterId;

    //! 床データのパターン
    [SerializeField] public int floorPattern;
    //! 壁のパターン
    [SerializeField] public int wallPattern;
    //! 照明のパターン
    [SerializeField] public int lightPattern;

    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.HousingInterior;
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
