/*
 * Bed-lying action that needs a holder and, on reset, registers its grandparent object as a
 * receiver.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  public class IW_GimmickAction_LieBed : IW_GimmickActionCluster
  {
    private IW_GimmickAction_LieBed()
    {
      NeedHolder = true;
    }
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.LieBed;
    }
    protected override void OnReset()
    {
      base.OnReset();

      IW_Bed bed = this.GetComponentInParent<IW_Bed>();
      // Takes the parent of the parent; if this object has no parent, or that parent has none, no
      // receiver is added.
      Transform parent = transform.parent == null ? null : transform.parent.parent;
      if (parent != null)
      {
        AddReceiver(parent.gameObject);
      }
    }
  }
}
