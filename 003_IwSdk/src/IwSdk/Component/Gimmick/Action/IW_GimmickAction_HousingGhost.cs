/*
 * Housing-ghost action holding an instance ID, a master record ID, a parent ID and a facing as
 * public fields. faceDir_ is a Vector4 initialized from Vector3.zero, so all four components start
 * at 0.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.WebAPI;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  //! サーバー情報
  public class IW_GimmickAction_HousingGhost : IW_GimmickActionCluster
  {
    //! インスタンスID
    [SerializeField]
    public ulong instanceId_;

    //! ギミックのマスターID
    [SerializeField]
    public int masterRecordId;

    //! 親のID※統合では使用しないが、プロトタイプでは使用する。ここで照らし合わせる
    [SerializeField]
    public ulong parentId_;

    //! 向き※統合では使用しないが、プロトタイプでは使用する。ここで照らし合わせる
    [SerializeField]
    public Vector4 faceDir_ = Vector3.zero;

    // コンストラクタ
    private IW_GimmickAction_HousingGhost()
    {
      // Sets NeedHolder to false, the opposite of the chair and bed actions.
      NeedHolder = false;
    }

    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.HousingGhost;
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
