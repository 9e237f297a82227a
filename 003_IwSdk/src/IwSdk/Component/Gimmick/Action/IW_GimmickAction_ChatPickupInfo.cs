/*
 * Chat-pickup action whose two public serialized fields are read by other code; it reports
 * ChatPickupInfo and resets through the base class.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  //! チャットピックアップイベント
  public class IW_GimmickAction_ChatPickupInfo : IW_GimmickActionCluster
  {
    /// <summary>
    /// Defaults to -1 and scaleRate_ defaults to 1.0 until values are set in the inspector.
    /// </summary>
    [SerializeField] public int chatAssign_ = -1;
    [SerializeField] public float scaleRate_ = 1.0f;

    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.ChatPickupInfo;
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
