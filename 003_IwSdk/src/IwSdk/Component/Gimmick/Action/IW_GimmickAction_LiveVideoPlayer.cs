/*
 * Live-video-player action with no settings of its own; it reports LiveVideoPlayer as its type and
 * resets through the base class.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.WebAPI;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  public class IW_GimmickAction_LiveVideoPlayer : IW_GimmickActionCluster
  {
    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.LiveVideoPlayer;
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
