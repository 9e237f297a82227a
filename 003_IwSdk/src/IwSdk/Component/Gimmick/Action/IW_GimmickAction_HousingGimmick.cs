/*
 * Housing-gimmick action keyed by an instance ID. On reset, it registers the nearest
 * IW_GimmickBase on its own object or an ancestor as a receiver.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.WebAPI;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  //! サーバー情報
  public class IW_GimmickAction_HousingGimmick : IW_GimmickActionCluster
  {
    //! インスタンスID
    [SerializeField] public ulong instanceId_;

    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.HousingGimmick;
    }
    protected override void OnReset()
    {
      base.OnReset();
      // GetComponentInParent also checks this object itself; if no gimmick base is found, no
      // receiver is added.
      var baseGimmick = this.transform.GetComponentInParent<IW_GimmickBase>();
      if (baseGimmick != null)
      {
        this.AddReceiver(baseGimmick.gameObject);
      }
    }
  }
}
