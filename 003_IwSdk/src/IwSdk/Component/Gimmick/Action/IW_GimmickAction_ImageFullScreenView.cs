/*
 * Full-screen image action that exposes one serialized texture through a read-only property; the
 * texture is assigned only through serialization, and nothing here rejects a null one.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  //! 画像フルスクリーンビュー
  public class IW_GimmickAction_ImageFullScreenView : IW_GimmickActionCluster
  {
    [SerializeField] private Texture2D displayTexture_;
    //! 画面に表示するテクスチャ
    public Texture2D DisplayTexture
    {
      get { return this.displayTexture_; }
    }
    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.ImageFullScreenView;
    }
    /// <summary>
    /// Reset leaves the texture untouched.
    /// </summary>
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
