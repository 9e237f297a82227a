/*
 * Directional-light action with public fields for other code to read. It has an on/off switch,
 * plus a color and an intensity that each come with their own flag saying whether to change that
 * value.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  public class IW_GimmickAction_DirectionalLight : IW_GimmickActionCluster
  {
    /// <summary>
    /// Defaults to true, unlike the two change flags, which default to false.
    /// </summary>
    [SerializeField] public bool useLight_ = true;

    //! ライトの色を変更するか
    [SerializeField] public bool useColor_ = false;
    //! 色
    [SerializeField] public Color color_ = Color.white;
    //! ライトの強さを変更するか
    [SerializeField] public bool useIntensity_ = false;
    //! 強さ
    [SerializeField] public float intensity_ = 1.0f;

    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.DirectionalLight;
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
