using UnityEngine;
using IwSdk;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using System.Runtime.CompilerServices;
#if UNITY_EDITOR
using UnityEditor;
#endif
using System.Collections.Concurrent;
using UnityEngine.Rendering.PostProcessing;
using IwSdk.Component.Gimmick.Action;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        private void SendPostProcessGrain(IW_GimmickBase gimmic,IW_GimmickSynchronize sync,ref uint byteCounter,byte[] buffer,bool bEnable,bool bColored,bool valueColored,bool bIntensity,float valueIntensity,bool bSize,float valueSize,bool bLuminanceContribution,float valueLuminanceContribution)
        {
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;

            MrsGen.set_bool(buffer, byteCounter, bColored);
            byteCounter += 1;

            MrsGen.set_bool(buffer, byteCounter, valueColored);
            byteCounter += 1;

            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bSize);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueSize);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bLuminanceContribution);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueLuminanceContribution);
            byteCounter += 4;
        }

        private void SendPostProcessLensDistortion(IW_GimmickBase gimmic,IW_GimmickSynchronize sync,ref uint byteCounter,byte[] buffer, bool bEnable, bool bIntensity, float valueIntensity, bool bX_Multiplier, float valueX_Multiplier, bool bY_Multiplier, float valueY_Multiplier, bool bCenter_X, float valueCenter_X, bool bCenter_Y, float valueCenter_Y, bool bScale, float valueScale)
        {

            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;

            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bX_Multiplier);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueX_Multiplier);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bY_Multiplier);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueY_Multiplier);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bCenter_X);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueCenter_X);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bCenter_Y);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueCenter_Y);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bScale);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueScale);
            byteCounter += 4;
        }

        private void SendPostProcessMotionBlur(IW_GimmickBase gimmic,IW_GimmickSynchronize sync,ref uint byteCounter,byte[] buffer,bool bEnable,bool bShutterAngle,float valueShutterAngle,bool bSampleCount,int valueSampleCount)
        {
            MrsGen.set_bool(buffer,byteCounter,bEnable);
            byteCounter+=1;

            MrsGen.set_bool(buffer,byteCounter,bShutterAngle);
            byteCounter+=1;

            MrsGen.set_f32(buffer,byteCounter,valueShutterAngle);
            byteCounter+=4;

            MrsGen.set_bool(buffer,byteCounter,bSampleCount);
            byteCounter+=1;

            MrsGen.set_i32(buffer,byteCounter,valueSampleCount);
            byteCounter+=4;
        }

        private void SendScreenSpaceReflections(IW_GimmickBase gimmic,IW_GimmickSynchronize sync,ref uint byteCounter,byte[] buffer,bool bEnable,bool bPreset,uint valuePreset,bool bMaximumMarchDistance,float valueMaximumMarchDistance,bool bDistanceFade,float valueDistanceFade,bool bVignette,float valueVignette)
        {
            MrsGen.set_bool(buffer,byteCounter,bEnable);
            byteCounter+=1;

            MrsGen.set_bool(buffer,byteCounter,bPreset);
            byteCounter+=1;

            MrsGen.set_u32(buffer,byteCounter,valuePreset);
            byteCounter+=4;

            MrsGen.set_bool(buffer, byteCounter, bMaximumMarchDistance);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueMaximumMarchDistance);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bDistanceFade);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueDistanceFade);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bVignette);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueVignette);
            byteCounter += 4;
        }

        private void SendPostProcessVignette(IW_GimmickBase gimmic,IW_GimmickSynchronize sync,ref uint byteCounter,byte[] buffer,bool bEnable,bool bMode,uint valueMode,bool bColor,Color valueColor,bool bCenter,Vector2 valueCenter,bool bIntensity,float valueIntensity,bool bSmoothness,float valueSmoothness,bool bRoundness,float valueRoundness,bool bRounded,bool valueRounded)
        {
            MrsGen.set_bool(buffer,byteCounter,bEnable);
            byteCounter+=1;

            MrsGen.set_bool(buffer,byteCounter,bMode);
            byteCounter+=1;

            MrsGen.set_u32(buffer,byteCounter,valueMode);
            byteCounter+=4;

            MrsGen.set_bool(buffer,byteCounter,bColor);
            byteCounter+=1;

            MrsGen.set_f32(buffer,byteCounter,valueColor.r);
            byteCounter+=4;
            MrsGen.set_f32(buffer,byteCounter,valueColor.g);
            byteCounter+=4;
            MrsGen.set_f32(buffer,byteCounter,valueColor.b);
            byteCounter+=4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.a);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bCenter);
            byteCounter += 1;

            MrsGen.set_f32(buffer,byteCounter,valueCenter.x);
            byteCounter+=4;
            MrsGen.set_f32(buffer,byteCounter,valueCenter.y);
            byteCounter+=4;

            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bSmoothness);
            byteCounter += 1;

            MrsGen.set_f32(buffer, byteCounter, valueSmoothness);
            byteCounter += 4;

            MrsGen.set_bool(buffer,byteCounter,bRoundness);
            byteCounter+=1;

            MrsGen.set_f32(buffer,byteCounter,valueRoundness);
            byteCounter+=4;

            MrsGen.set_bool(buffer,byteCounter,bRounded);
            byteCounter+=1;

            MrsGen.set_bool(buffer,byteCounter,valueRounded);
            byteCounter+=1;
        }

        private void RecievePostProcess(IW_GimmickSynchronize obj, byte[] data)
        {
            PostProcessVolume vol = obj.gameObject.GetComponent<PostProcessVolume>();
            if (vol == null)
            {
                return;
            }
            bool bEnable = MrsGen.get_bool(data, 0);
            if (bEnable)
            {
                uint idx = 1;
                IW_GimmickAction_PostProcess.PostProcessTargetFlag flag = (IW_GimmickAction_PostProcess.PostProcessTargetFlag)MrsGen.get_u32(data, idx);
                idx+=(4);
                vol.weight = MrsGen.get_f32(data, idx);idx+=(4);
                vol.priority = MrsGen.get_f32(data, idx);idx+=(4);
                if ((1 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    uint c = MrsGen.get_u32(data, idx);
                    idx += 4;
                    bool d = MrsGen.get_bool(data, idx);
                    idx++;
                    float e = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool g = MrsGen.get_bool(data, idx);
                    idx++;
                    float h= MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool i = MrsGen.get_bool(data, idx);
                    idx++;
                    Color color = Color.black;
                    color.r = MrsGen.get_f32(data, idx);
                    idx += 4;
                    color.g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    color.b = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool j = MrsGen.get_bool(data, idx);
                    idx++;
                    bool k = MrsGen.get_bool(data, idx);
                    idx++;
                    ExecAmbientOcculusion(vol, a, b, c, d, e, g, h, i, color, j, k);
                }

                if ((2 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    float c = MrsGen.get_f32(data, idx);
                    idx += 4;
                    float d = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool e = MrsGen.get_bool(data, idx);
                    idx++;
                    float g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool h = MrsGen.get_bool(data, idx);
                    idx++;
                    float i = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool j = MrsGen.get_bool(data, idx);
                    idx++;
                    float k = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool l = MrsGen.get_bool(data, idx);
                    idx++;
                    uint m = MrsGen.get_u32(data, idx);
                    idx += 4;
                    bool n = MrsGen.get_bool(data, idx);
                    idx++;
                    float o = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool p = MrsGen.get_bool(data, idx);
                    idx++;
                    float q = MrsGen.get_f32(data, idx);
                    idx += 4;
                    ExecPostProcessAutoExposure(vol, a, b, new Vector2(c, d), e, g, h, i, j, k, l, m, n, o, p, q);
                }

                if ((4 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    float c = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool d = MrsGen.get_bool(data, idx);
                    idx++;
                    float e = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool f = MrsGen.get_bool(data, idx);
                    idx++;
                    float g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool h = MrsGen.get_bool(data, idx);
                    idx++;
                    float i = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool j = MrsGen.get_bool(data, idx);
                    idx++;
                    float k = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool l = MrsGen.get_bool(data, idx);
                    idx++;
                    float m = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool n = MrsGen.get_bool(data, idx);
                    idx++;
                    Color color = Color.white;
                    color.r = MrsGen.get_f32(data, idx);
                    idx += 4;
                    color.g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    color.b = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool o = MrsGen.get_bool(data, idx);
                    idx++;
                    bool p = MrsGen.get_bool(data, idx);
                    idx++;
                    ExecPostProcessBloom(vol, a, b, c, d, e, f, g, h, i, j, k, l, m, n, color, o, p);
                }

                if ((8 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    float c = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool d = MrsGen.get_bool(data, idx);
                    idx++;
                    bool e = MrsGen.get_bool(data, idx);
                    idx++;
                    ExecPostProcessChromaticAberration(vol, a, b, c, d, e);
                }

                if ((32 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    float c = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool d = MrsGen.get_bool(data, idx);
                    idx++;
                    float e = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool f = MrsGen.get_bool(data, idx);
                    idx++;
                    float g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool h = MrsGen.get_bool(data, idx);
                    idx++;
                    uint i = MrsGen.get_u32(data, idx);
                    idx += 4;
                    ExecDepthOfField(vol, a, b, c, d, e, f, g, h, i);
                }

                if ((64 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    bool c = MrsGen.get_bool(data, idx);
                    idx++;
                    bool d = MrsGen.get_bool(data, idx);
                    idx++;
                    float e = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool f = MrsGen.get_bool(data, idx);
                    idx++;
                    float g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool h = MrsGen.get_bool(data, idx);
                    idx++;
                    float i = MrsGen.get_f32(data, idx);
                    idx += 4;
                    ExecPostProcessGrain(vol, a, b, c, d, e, f, g, h, i);
                }

                if ((128 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    float c = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool d = MrsGen.get_bool(data, idx);
                    idx++;
                    float e = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool f = MrsGen.get_bool(data, idx);
                    idx++;
                    float g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool h = MrsGen.get_bool(data, idx);
                    idx++;
                    float i = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool j = MrsGen.get_bool(data, idx);
                    idx++;
                    float k = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool l = MrsGen.get_bool(data, idx);
                    idx++;
                    float m = MrsGen.get_f32(data, idx);
                    idx += 4;
                    ExecPostProcessLensDistortion(vol, a, b, c, d, e, f, g, h, i, j, k, l, m);
                }

                if ((256 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    float c = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool d = MrsGen.get_bool(data, idx);
                    idx++;
                    int e = MrsGen.get_i32(data, idx);
                    idx += 4;
                    ExecPostProcessMotionBlur(vol, a, b, c, d, e);
                }

                if ((512 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    uint c = MrsGen.get_u32(data, idx);
                    idx += 4;
                    bool d = MrsGen.get_bool(data, idx);
                    idx++;
                    float e = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool f = MrsGen.get_bool(data, idx);
                    idx++;
                    float g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool h = MrsGen.get_bool(data, idx);
                    idx++;
                    float i = MrsGen.get_f32(data, idx);
                    idx += 4;
                    ExecScreenSpaceReflections(vol, a, b, c, d, e, f, g, h, i);
                }
                if ((1024 & (int)flag) > 0)
                {
                    bool a = MrsGen.get_bool(data, idx);
                    idx++;
                    bool b = MrsGen.get_bool(data, idx);
                    idx++;
                    uint c = MrsGen.get_u32(data, idx);
                    idx += 4;
                    bool d = MrsGen.get_bool(data, idx);
                    idx++;
                    Color color = Color.black;
                    color.r = MrsGen.get_f32(data, idx);
                    idx += 4;
                    color.g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    color.b = MrsGen.get_f32(data, idx);
                    idx += 4;
                    color.a = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool e = MrsGen.get_bool(data, idx);
                    idx++;
                    Vector2 center = Vector2.zero;
                    center.x = MrsGen.get_f32(data, idx);
                    idx += 4;
                    center.y = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool f = MrsGen.get_bool(data, idx);
                    idx++;
                    float g = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool h = MrsGen.get_bool(data, idx);
                    idx++;
                    float i = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool j = MrsGen.get_bool(data, idx);
                    idx++;
                    float k = MrsGen.get_f32(data, idx);
                    idx += 4;
                    bool l = MrsGen.get_bool(data, idx);
                    idx++;
                    bool m=MrsGen.get_bool(data, idx);
                    idx++;
                    ExecPostProcessVignette(vol, a, b, c, d, color, e, center, f, g, h, i, j, k, l, m);
                }
            }
        }



        //PostEffect ReadParam
        public static bool GetAmbientOcculusionParam(PostProcessVolume postVolume, ref bool bEnable, ref bool bMode, ref uint valueMode, ref bool bIntensity, ref float valueIntensity, ref bool bThicknessModifier, ref float valueThicknessModifier, ref bool bColor, ref Color valueColor, ref bool bAmbientOnly, ref bool valueAmbientOnly)
        {
            if (postVolume == null)
                return false;

            //エフェクトのパラメータ読み込み
            if (!postVolume.profile.HasSettings<AmbientOcclusion>())
                return false;

            AmbientOcclusion effectSettigns = postVolume.profile.GetSetting<AmbientOcclusion>();

            bEnable = effectSettigns.enabled.value;

            bMode = effectSettigns.mode.overrideState;
            valueMode = (uint)effectSettigns.mode.value;

            bIntensity = effectSettigns.intensity.overrideState;
            valueIntensity = effectSettigns.intensity.value;

            bThicknessModifier = effectSettigns.thicknessModifier.overrideState;
            valueThicknessModifier = effectSettigns.thicknessModifier.value;

            bColor = effectSettigns.color.overrideState;
            valueColor = effectSettigns.color.value;

            bAmbientOnly = effectSettigns.ambientOnly.overrideState;
            valueAmbientOnly = effectSettigns.ambientOnly.value;

            return true;
        }

        public static bool GetAutoExposureParam(PostProcessVolume postVolume, ref bool bEnable, ref bool bFiltering, ref Vector2 valueFiltering, ref bool bMinimum, ref float valueMinimum, ref bool bMaximum, ref float valueMaximum, ref bool bExposureCompensation, ref float valueExposureCompensation, ref bool bType, ref uint valueType, ref bool bSpeedUp, ref float valueSpeedUp, ref bool bSpeedDown, ref float valueSpeedDown)
        {
            if (postVolume == null)
                return false;

            //エフェクトのパラメータ読み込み
            if (!postVolume.profile.HasSettings<AutoExposure>())
                return false;

            AutoExposure effectSettigns = postVolume.profile.GetSetting<AutoExposure>();

            bEnable = effectSettigns.enabled.value;

            bFiltering = effectSettigns.filtering.overrideState;
            valueFiltering = effectSettigns.filtering.value;

            bMinimum = effectSettigns.minLuminance.overrideState;
            valueMinimum = effectSettigns.minLuminance.value;

            bMaximum = effectSettigns.maxLuminance.overrideState;
            valueMaximum = effectSettigns.maxLuminance.value;

            bExposureCompensation = effectSettigns.keyValue.overrideState;
            valueExposureCompensation = effectSettigns.keyValue.value;

            bType = effectSettigns.eyeAdaptation.overrideState;
            valueType = (uint)effectSettigns.eyeAdaptation.value;

            bSpeedUp = effectSettigns.speedUp.overrideState;
            valueSpeedUp = effectSettigns.speedUp.value;

            bSpeedDown = effectSettigns.speedDown.overrideState;
            valueSpeedDown = effectSettigns.speedDown.value;

            return true;
        }

        public static bool GetPostProcessBloomParam(PostProcessVolume postVolume, ref bool bEnable, ref bool bIntensity, ref float valueIntensity, ref bool bThreshold, ref float valueThreshold, ref bool bSoftKnee, ref float valueSoftKnee, ref bool bClamp, ref float valueClamp, ref bool bDiffusion, ref float valueDiffusion, ref bool bAnamorphicRatio, ref float valueAnamorphicRatio, ref bool bColor, ref Color valueColor, ref bool bFastMode, ref bool valueFastMode)
        {
            if (postVolume == null)
                return false;

            //エフェクトのパラメータ読み込み
            if (!postVolume.profile.HasSettings<Bloom>())
                return false;

            Bloom effectSettigns = postVolume.profile.GetSetting<Bloom>();

            bEnable = effectSettigns.enabled.value;

            bIntensity = effectSettigns.intensity.overrideState;
            valueIntensity = effectSettigns.intensity.value;

            bThreshold = effectSettigns.threshold.overrideState;
            valueThreshold = effectSettigns.threshold.value;

            bSoftKnee = effectSettigns.softKnee.overrideState;
            valueSoftKnee = effectSettigns.softKnee.value;

            bClamp = effectSettigns.clamp.overrideState;
            valueClamp = effectSettigns.clamp.value;

            bDiffusion = effectSettigns.diffusion.overrideState;
            valueDiffusion = effectSettigns.diffusion.value;

            bAnamorphicRatio = effectSettigns.anamorphicRatio.overrideState;
            valueAnamorphicRatio = effectSettigns.anamorphicRatio.value;

            bColor = effectSettigns.color.overrideState;
            valueColor = effectSettigns.color.value;

            bFastMode = effectSettigns.fastMode.overrideState;
            valueFastMode = effectSettigns.fastMode.value;

            return true;
        }

        public static bool GetChromaticAberrationParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bIntensity, ref float valueIntensity, ref bool bFastMode, ref bool valueFastMode)
        {
            if (postVolume == null)
            {
                return false;
            }
            if (!postVolume.profile.HasSettings<ChromaticAberration>())
            {
                return false;
            }
            ChromaticAberration effectSettigns = postVolume.profile.GetSetting<ChromaticAberration>();
            bEnable = effectSettigns.enabled.value;
            bIntensity = effectSettigns.intensity.overrideState;
            valueIntensity = effectSettigns.intensity.value;
            bFastMode = effectSettigns.fastMode.overrideState;
            valueFastMode = effectSettigns.fastMode.value;
            return true;
        }

        public static bool GetDepthOfFieldParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bFocusDistance, ref float valueFocusDistance, ref bool bAperture, ref float valueAperture, ref bool bFocalLength, ref float valueFocalLength, ref bool bMaxBlurSize, ref uint valueMaxBlurSize)
        {
            if (postVolume == null)
            {
                return false;
            }
            if (!postVolume.profile.HasSettings<DepthOfField>())
            {
                return false;
            }
            DepthOfField effectSettigns = postVolume.profile.GetSetting<DepthOfField>();
            
            bEnable = effectSettigns.enabled.value;

            bFocusDistance = effectSettigns.focusDistance.overrideState;
            valueFocusDistance = effectSettigns.focusDistance.value;

            bAperture = effectSettigns.aperture.overrideState;
            valueAperture = effectSettigns.aperture.value;
            
            bFocalLength = effectSettigns.focalLength.overrideState;
            valueFocalLength = effectSettigns.focalLength.value;

            bMaxBlurSize = effectSettigns.kernelSize.overrideState;
            valueMaxBlurSize = (uint)effectSettigns.kernelSize.value;
            return true;
        }
    }
}
