/*
 * Client-screen action holding four independent switches that turn the client's main camera and
 * HUD off or on. All four default to false, so nothing is requested unless a switch is ticked.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  //! クライアント画面制御
  public class IW_GimmickAction_ClientScreen : IW_GimmickActionCluster
  {
    //! クライアントに描画されているメインカメラを無効化
    [SerializeField] bool disableMainCamera_ = false;
    /// <summary>
    /// The disable and enable switches are separate fields, so both of a pair can be set at once;
    /// nothing in this class rules that out.
    /// </summary>
    public bool DisableMainCamera
    {
      get { return this.disableMainCamera_; }
    }
    //! クライアントに描画されているメインカメラを有効化
    [SerializeField] bool enableMainCamera_ = false;
    public bool EnableMainCamera
    {
      get { return this.enableMainCamera_; }
    }
    //! クライアントに描画されているHUDやダイアログ類を消す
    [SerializeField] bool disableHUD_ = false;
    public bool DisableHUD
    {
      get { return this.disableHUD_; }
    }
    //! クライアントに描画されているHUDやダイアログ類の描画を始める
    [SerializeField] bool enableHUD_ = false;
    public bool EnableHUD
    {
      get { return this.enableHUD_; }
    }

    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.ClientScreen;
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
