/*
 * Passes post-processing settings to a callback that is registered from outside, instead of
 * changing any effect itself. SetOperateFunction stores the callback. OnReset builds a trigger
 * cluster of type None that holds a PostProcess action. SetParameter walks every such trigger and
 * action and calls the callback once per action, passing the volume object and a full set of typed
 * values. Each Set helper fixes the target effect and an item number and puts its one argument in
 * the matching typed slot, filling every other slot with zero, false or Color.black. Until a
 * callback is registered, every setter does nothing.
 */
using UnityEngine;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;

namespace IwSdk.Component.Gimmick.Gadget
{
  public class IW_PostProcess : IW_GimmickBase
  {
    /// <summary>
    /// This serialized reference goes unchanged to the callback and is also returned by
    /// GetPostProcessVolumeObject. The class never checks it for null, so a null value reaches the
    /// callback as it is.
    /// </summary>
    [SerializeField] private GameObject PostProcessVolumeObject = null;

    /// <summary>
    /// ポストエフェクトのアクションを行うメソッドの型を定義.
    /// </summary>
    public delegate void OperateFunction(
      IW_GimmickBase gimmick,                     // [in]操作対象のギミック.
      GameObject postObj,                         // [in]操作対象のポストエフェクトオブジェクト.
      IW_GimmickAction_PostProcess action,        // [in]実行対象のアクションギミック.
      IW_GimmickAction_PostProcess.PostProcessTargetFlag target,  // [in]操作対象のポストエフェクト.
      uint selectParam,                           // [in]走馬灯内で使用するパラメータ番号.
      bool bParam,                                // [in]ON/OFf項目設定値.
      int iParam,                                 // [in]int型項目設定値.
      uint uiParam,                               // [in]uint型項目設定値.
      float fParam,                               // [in]float型項目設定値.
      Vector2 v2Param,                            // [in]Vector2型項目設定値.
      Vector3 v3Param,                            // [in]Vector3型項目設定値.
      Vector4 v4Param,                            // [in]Vector4型項目設定値.
      Color colorParam                            // [in]Color型項目設定値.
      );

    // 対象となるポストエフェクト操作情報.
    OperateFunction operateFunction_ = null;

    /// <summary>
    /// ポストエフェクトのオブジェクトを返す.
    /// </summary>
    /// <returns>ポストエフェクトのオブジェクト</returns>
    public GameObject GetPostProcessVolumeObject()
    {
      // This is the same object SetParameter passes as postObj, so a caller can see which volume
      // the callback will receive.
      return PostProcessVolumeObject;
    }

    /// <summary>
    /// ポストエフェクトにかかる関数を登録する.
    /// </summary>
    /// <param name="func">ポストエフェクトにかかる関数</param>
    public void SetOperateFunction(OperateFunction func)
    {
      // This replaces any earlier callback rather than adding to it, so only the last registered
      // function is called. Passing null makes every setter a no-op again.
      operateFunction_ = func;
    }

    /// <summary>
    /// Builds the structure SetParameter searches: a None trigger cluster and, inside the first
    /// entry of the trigger list, a PostProcess action cluster. The [0] index assumes the trigger
    /// just made is first in that list.
    /// </summary>
    protected override void OnReset()
    {
      // ベースの初期化を実行.
      base.OnReset();

      // 自身の初期化.
      MakeTriggerCluster(IW_GimmickTriggerType.None, true);
      (GetTriggerList()[0].GetComponent<IW_GimmickTriggerCluster>()).
        MakeActionCluster(IW_GimmickActionType.PostProcess, true);
    }

    /// <summary>
    /// ポストエフェクトのパラメータを設定する.
    /// </summary>
    /// <param name="target">対象のポストエフェクト</param>
    /// <param name="selectParam">走馬灯内で使用するパラメータ番号</param>
    /// <param name="bParam">ON/OFf項目設定値</param>
    /// <param name="iParam">int型項目設定値</param>
    /// <param name="uiParam">uint型項目設定値</param>
    /// <param name="fParam">float型項目設定値</param>
    /// <param name="v2Param">Vector2型項目設定値</param>
    /// <param name="v3Param">Vector3型項目設定値</param>
    /// <param name="v4Param">Vector4型項目設定値</param>
    /// <param name="colorParam">Color型項目設定値</param>
    public void SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag target, uint selectParam,
      bool bParam, int iParam, uint uiParam, float fParam, Vector2 v2Param, Vector3 v3Param, Vector4 v4Param, Color colorParam)
    {
      // ポストエフェクト情報登録済?.
      if (operateFunction_ != null)
      {
        // 自身が所有するギミックトリガー取得.
        var triList = FindTrigger(IW_GimmickTriggerType.None);
        // Both loops accept empty results; with no None trigger or no PostProcess action, the
        // callback is never called. Example: two None triggers holding one PostProcess action each
        // give two callback calls with the same values, differing only in the action passed.
        foreach (IW_GimmickTriggerCluster triggerCluster in triList)
        {
          // 対象アクション取得.
          var actList = triggerCluster.FindAction(IW_GimmickActionType.PostProcess);
          // Each cluster found is cast through object to IW_GimmickAction_PostProcess. This direct
          // cast throws InvalidCastException if a cluster returned for the PostProcess type is not
          // of that class.
          foreach (IW_GimmickActionCluster actionCluster in actList)
          {
            // ポストエフェクト操作関数呼び出し.
            operateFunction_(this, PostProcessVolumeObject, (IW_GimmickAction_PostProcess)(object)actionCluster,
              target, selectParam, bParam, iParam, uiParam, fParam, v2Param, v3Param, v4Param, colorParam);
          }
        }
      }
    }

    /// <summary>
    /// [AmbientOcclusion]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetAmbientOcclusionEnable(bool bParam)
    {
      // Item numbers start at 1 for each effect, and in every effect group here item 1 is the
      // on/off switch carried in bParam. A number alone does not name an item: 2 is Mode with a
      // uint for AmbientOcclusion but Intensity with a float for Bloom. Only the pair of target
      // and selectParam identifies an item.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AmbientOcclusion,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AmbientOcclusion]対象モード項目設定.
    /// </summary>
    /// <param name="uiParam">uint型項目設定値</param>
    public void SetAmbientOcclusionMode(uint uiParam)
    {
      // AmbientOcclusion item 2 carries its value in uiParam; the zero, false and Color.black
      // fillers in the other slots carry no data.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AmbientOcclusion,
       2, false, 0, uiParam, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AmbientOcclusion]Intensity項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetAmbientOcclusionIntensity(float fParam)
    {
      // Item 3 sends a float in fParam, the same slot item 4 uses, so only the item number
      // separates Intensity from ThicknessModifier.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AmbientOcclusion,
       3, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AmbientOcclusion]ThicknessModifier項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetAmbientOcclusionThicknessModifier(float fParam)
    {
      // Item 4 also sends its float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AmbientOcclusion,
       4, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AmbientOcclusion]Color項目設定.
    /// </summary>
    /// <param name="colorParam">Color型項目設定値</param>
    public void SetAmbientOcclusionColor(Color colorParam)
    {
      // Item 5 sends the colour in colorParam. Color.black is also the filler every other setter
      // uses, so a black colour can be told from filler only by the item number.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AmbientOcclusion,
       5, false, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, colorParam);
    }

    /// <summary>
    /// [AmbientOcclusion]AmbientOnly項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetAmbientOcclusionAmbientOnly(bool bParam)
    {
      // Item 6 is a second on/off value in bParam. The callback has only the item number to decide
      // whether bParam means the switch or AmbientOnly.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AmbientOcclusion,
       6, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AutoExposure]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetAutoExposureEnable(bool bParam)
    {
      // AutoExposure numbering starts again at 1 with its on/off switch.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AutoExposure]Filtering項目設定.
    /// </summary>
    /// <param name="v2Param">Vector2型項目設定値</param>
    public void SetAutoExposureFiltering(Vector2 v2Param)
    {
      // Item 2 fills v2Param; only this helper and SetVignetteCenter put a non-zero Vector2 there.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure,
       2, false, 0, 0, 0.0f, v2Param, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AutoExposure]Minimum項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetAutoExposureMinimum(float fParam)
    {
      // Items 3, 4 and 5 all send a float in fParam; only the item number tells Minimum, Maximum
      // and Compensation apart.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure,
       3, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AutoExposure]Maximum項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetAutoExposureMaximum(float fParam)
    {
      // Item 4 sends a float in fParam, between Minimum at 3 and Compensation at 5.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure,
       4, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AutoExposure]Compensation項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetAutoExposureCompensation(float fParam)
    {
      // Item 5 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure,
       5, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AutoExposure]Type項目設定.
    /// </summary>
    /// <param name="uiParam">uint型項目設定値</param>
    public void SetAutoExposureType(uint uiParam)
    {
      // Item 6 sits between float items but carries its value in uiParam, so the slot used does
      // not follow the item order.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure,
       6, false, 0, uiParam, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AutoExposure]SpeedUp項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetAutoExposureSpeedUp(float fParam)
    {
      // Items 7 and 8 both send their speed values as floats in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure,
       7, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [AutoExposure]SpeedDown項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetAutoExposureSpeedDown(float fParam)
    {
      // Item 8 is the highest AutoExposure item these helpers send.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure,
       8, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Bloom]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetBloomEnable(bool bParam)
    {
      // Bloom has the widest item range here, from 1 to 9, with item 1 as the on/off switch.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Bloom]Intensity項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetBloomIntensity(float fParam)
    {
      // Items 2 through 7 all carry a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom,
       2, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Bloom]Threshold項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetBloomThreshold(float fParam)
    {
      // Item 3 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom,
       3, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Bloom]SoftKnee項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetBloomSoftKnee(float fParam)
    {
      // Item 4 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom,
       4, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Bloom]Clamp項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetBloomClamp(float fParam)
    {
      // Item 5 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom,
       5, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Bloom]Diffusion項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetBloomDiffusion(float fParam)
    {
      // Item 6 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom,
       6, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Bloom]AnamorphicRatio項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetBloomAnamorphicRatio(float fParam)
    {
      // Item 7 is the last of the float items for Bloom.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom,
       7, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Bloom]Color項目設定.
    /// </summary>
    /// <param name="colorParam">Color型項目設定値</param>
    public void SetBloomColor(Color colorParam)
    {
      // Item 8 uses colorParam, as AmbientOcclusion item 5 and Vignette item 3 do.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom,
       8, false, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, colorParam);
    }

    /// <summary>
    /// [Bloom]FastMode項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetBloomFastMode(bool bParam)
    {
      // Item 9 is a second bool item after the switch, so bParam's meaning again depends on the
      // item number.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom,
       9, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [ChromaticAbberation]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetChromaticAbberationEnable(bool bParam)
    {
      // ChromaticAberration has three items: the switch, a float intensity and a bool at item 3.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.ChromaticAberration,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [ChromaticAbberation]Intensity項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetChromaticAbberationIntensity(float fParam)
    {
      // Item 2 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.ChromaticAberration,
       2, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }
    /// <summary>
    /// [ChromaticAbberation]FastMode項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetChromaticAbberationFastMode(bool bParam)
    {
      // Item 3 sends a bool in bParam, like the switch at item 1.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.ChromaticAberration,
       3, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [DepthOfField]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetDepthOfFieldnEnable(bool bParam)
    {
      // DepthOfField has items 1 to 5, starting with the switch.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.DepthOfField,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [DepthOfField]FocusDistance項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetDepthOfFieldnFocusDistance(float fParam)
    {
      // Items 2 to 4 send floats in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.DepthOfField,
       2, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [DepthOfField]Aperture項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetDepthOfFieldnAperture(float fParam)
    {
      // Item 3 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.DepthOfField,
       3, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [DepthOfField]FocalLength項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetDepthOfFieldnFocalLength(float fParam)
    {
      // Item 4 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.DepthOfField,
       4, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [DepthOfField]MaxBlurSize項目設定.
    /// </summary>
    /// <param name="uiParam">uint型項目設定値</param>
    public void SetDepthOfFieldnMaxBlurSize(uint uiParam)
    {
      // Item 5 goes in uiParam, so no negative size can be passed, and the value is forwarded with
      // no range check here.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.DepthOfField,
       5, false, 0, uiParam, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Grain]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetGrainEnable(bool bParam)
    {
      // Grain has items 1 to 5, starting with the switch.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Grain,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Grain]Colored項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetGrainColored(bool bParam)
    {
      // Item 2 is a bool in bParam, the same slot as the switch.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Grain,
       2, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Grain]Intensity項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetGrainIntensity(float fParam)
    {
      // Items 3 to 5 send floats in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Grain,
       3, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Grain]Size項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetGrainSize(float fParam)
    {
      // Item 4 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Grain,
       4, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Grain]LuminanceContribution項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetGrainLuminanceContribution(float fParam)
    {
      // Item 5 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Grain,
       5, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [LensDistortion]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetLensDistortionEnable(bool bParam)
    {
      // LensDistortion has items 1 to 7, starting with the switch.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.LensDistortion,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [LensDistortion]Intensity項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetLensDistortionIntensity(float fParam)
    {
      // Items 2 to 7 all send floats in fParam, so the multipliers, centre coordinates and scale
      // are told apart only by the item number.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.LensDistortion,
       2, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [LensDistortion]X_Multiplier項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetLensDistortionX_Multiplier(float fParam)
    {
      // Item 3 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.LensDistortion,
       3, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [LensDistortion]Y_Multiplier項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetLensDistortionY_Multiplier(float fParam)
    {
      // Item 4 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.LensDistortion,
       4, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [LensDistortion]Center_X項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetLensDistortionCenter_X(float fParam)
    {
      // Item 5 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.LensDistortion,
       5, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [LensDistortion]Center_Y項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetLensDistortionCenter_Y(float fParam)
    {
      // Item 6 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.LensDistortion,
       6, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [LensDistortion]Scale項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetLensDistortionScale(float fParam)
    {
      // Item 7 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.LensDistortion,
       7, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [MotionBlur]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetMotionBlurEnable(bool bParam)
    {
      // MotionBlur has items 1 to 3, starting with the switch.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.MotionBlur,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [MotionBlur]ShutterAngle項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetMotionBlurShutterAngle(float fParam)
    {
      // Item 2 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.MotionBlur,
       2, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [MotionBlur]SampleCount項目設定.
    /// </summary>
    /// <param name="iParam">int型項目設定値</param>
    public void SetMotionBlurSampleCount(int iParam)
    {
      // SampleCount is the only item in this class sent through iParam; every other helper passes
      // 0 there.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.MotionBlur,
       3, false, iParam, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [ScreenSpaceReflections]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetScreenSpaceReflectionsEnable(bool bParam)
    {
      // ScreenSpaceReflections has items 1 to 5, starting with the switch.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.ScreenSpaceReflections,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [ScreenSpaceReflections]Preset項目設定.
    /// </summary>
    /// <param name="uiParam">uint型項目設定値</param>
    public void SetScreenSpaceReflectionsPreset(uint uiParam)
    {
      // Item 2 carries the preset in uiParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.ScreenSpaceReflections,
       2, false, 0, uiParam, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [ScreenSpaceReflections]MaximumMarchDistance項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetScreenSpaceReflectionsMaximumMarchDistancet(float fParam)
    {
      // Items 3 to 5 send floats in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.ScreenSpaceReflections,
       3, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [ScreenSpaceReflections]DistanceFade項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetScreenSpaceReflectionsDistanceFade(float fParam)
    {
      // Item 4 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.ScreenSpaceReflections,
       4, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [ScreenSpaceReflections]Vignette項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetScreenSpaceReflectionsVignette(float fParam)
    {
      // Item 5 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.ScreenSpaceReflections,
       5, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Vignette]オン/オフ項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetVignetteEnable(bool bParam)
    {
      // Vignette has items 1 to 8, starting with the switch.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette,
       1, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Vignette]Mode項目設定.
    /// </summary>
    /// <param name="uiParam">uint型項目設定値</param>
    public void SetVignetteMode(uint uiParam)
    {
      // Item 2 carries the mode in uiParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette,
       2, false, 0, uiParam, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Vignette]Color項目設定.
    /// </summary>
    /// <param name="colorParam">Color型項目設定値</param>
    public void SetVignetteColor(Color colorParam)
    {
      // Item 3 carries the colour in colorParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette,
       3, false, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, colorParam);
    }

    /// <summary>
    /// [Vignette]Center項目設定.
    /// </summary>
    /// <param name="v2Param">Vector2型項目設定値</param>
    public void SetVignetteCenter(Vector2 v2Param)
    {
      // Item 4 fills v2Param.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette,
       4, false, 0, 0, 0.0f, v2Param, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Vignette]Intensity項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetVignetteIntensity(float fParam)
    {
      // Items 5 to 7 send floats in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette,
       5, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Vignette]Smoothness項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetVignetteSmoothness(float fParam)
    {
      // Item 6 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette,
       6, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Vignette]Roundness項目設定.
    /// </summary>
    /// <param name="fParam">float型項目設定値</param>
    public void SetVignetteRoundness(float fParam)
    {
      // Item 7 sends a float in fParam.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette,
       7, false, 0, 0, fParam, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }

    /// <summary>
    /// [Vignette]Rounded項目設定.
    /// </summary>
    /// <param name="bParam">オン/オフ項目設定値</param>
    public void SetVignetteRounded(bool bParam)
    {
      // Item 8 is a bool in bParam. None of the helpers fills v3Param or v4Param, so only a direct
      // SetParameter call can send non-zero values in those slots.
      SetParameter(IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette,
       8, bParam, 0, 0, 0.0f, Vector2.zero, Vector3.zero, Vector4.zero, Color.black);
    }
  }
}
