/*
 * Color-fade action holding a fade type, start and end colors, the name of the field to change,
 * and a duration. All of these except the field name have getters and setters. The enum comments
 * describe FromNow_ToB as fading from the current color to B, and FromA_ToB as fading from color A
 * to B.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  public class IW_GimmickAction_FadeColor : IW_GimmickActionCluster
  {
    //! フェードタイプ
    public enum FadeType
    {
      FromNow_ToB,// 現在の色からB
      FromA_ToB,//a色からB
      // The same values under the names the app uses.
      FromNow = FromNow_ToB,
    }

    //! フェードタイプ
    [SerializeField] private FadeType type_ = FadeType.FromNow_ToB;
    /// <summary>
    /// Having a setter lets code change the fade type at run time, not only in the inspector.
    /// </summary>
    public FadeType Type
    {
      get { return type_; }
      set { this.type_ = value; }
    }

    //! 開始色
    [SerializeField] private Color fromColor_ = Color.white;
    public Color FromColor
    {
      get { return fromColor_; }
      set { this.fromColor_ = value; }
    }

    //! 終了色
    [SerializeField] private Color toColor_ = Color.white;
    public Color ToColor
    {
      get { return toColor_; }
      set { this.toColor_ = value; }
    }

    //! 変更するフィールド名
    [SerializeField] private string colorParameterName_ = "";

    //! 変化時間
    [SerializeField] private float time_;
    /// <summary>
    /// time_ has no initializer, so a new component starts with a duration of 0.
    /// </summary>
    public float Time
    {
      get { return time_; }
      set { this.time_ = value; }
    }

    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.FadeColor;
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
