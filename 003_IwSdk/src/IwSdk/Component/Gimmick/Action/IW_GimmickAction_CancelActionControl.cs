/*
 * Action with no settings of its own: it reports CancelActionControl as its type and resets
 * through the base class.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  public class IW_GimmickAction_CancelActionControl : IW_GimmickActionCluster
  {
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.CancelActionControl;
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
