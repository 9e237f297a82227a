/*
 * Chair-sitting action that needs a holder and, on reset, registers the gimmick that owns its
 * trigger as a receiver.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  public class IW_GimmickAction_ChairStation : IW_GimmickActionCluster
  {
    /// <summary>
    /// NeedHolder is set in the constructor, so it already holds before any reset runs.
    /// </summary>
    private IW_GimmickAction_ChairStation()
    {
      NeedHolder = true;
    }
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.ChairSit;
    }
    protected override void OnReset()
    {
      base.OnReset();
      // Follows the chain action → trigger cluster → gimmick; if either link is null, no receiver
      // is added and the reset still completes.
      IW_GimmickTriggerCluster triggerCluster = this.GetBelongTrigger();
      if (triggerCluster != null)
      {
        IW_GimmickBase belong = triggerCluster.GetBelongGimmick();
        if (belong != null)
        {
          AddReceiver(belong.gameObject);
        }
      }
    }
  }
}
