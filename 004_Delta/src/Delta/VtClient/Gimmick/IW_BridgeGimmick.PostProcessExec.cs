namespace Delta.VtClient.Gimmick
{
    using System;
#if UNITY_EDITOR
    using UnityEditor;
#endif
    using UnityEngine;

#if UNITY_5_3_OR_NEWER
    using UnityEngine.SceneManagement;
#endif



    using UnityEngine.Rendering.PostProcessing;

    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        // ******************************************
        // static 
        // ******************************************
        public static bool GetGrainParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bColored, ref bool valueColored
                                                                    , ref bool bIntensity, ref float valueIntensity
                                                                    , ref bool bSize, ref float valueSize
                                                                    , ref bool bLuminanceContribution, ref float valueLuminanceContribution)
        {
            if (postVolume == null || postVolume.profile.HasSettings<Grain>() == false)
            {
                return false;
            }
            Grain get = postVolume.profile.GetSetting<Grain>();
            bEnable = (bool)((ParameterOverride<bool>)(get as PostProcessEffectSettings).enabled);
            bColored = get.colored.overrideState;
            valueColored = (bool)((ParameterOverride<bool>)get.colored);
            bIntensity = get.intensity.overrideState;
            valueIntensity = (float)((ParameterOverride<float>)get.intensity);
            bSize = get.size.overrideState;
            valueSize = (float)((ParameterOverride<float>)get.size);
            bLuminanceContribution = get.lumContrib.overrideState;
            valueLuminanceContribution = (float)((ParameterOverride<float>)get.lumContrib);
            return true;
        }
        public static bool GetLensDistortionParameter(PostProcessVolume postVolume, ref bool bEnable, 
                                                                    ref bool bIntensity, ref float valueIntensity,
                                                                    ref bool bX_Multiplier, ref float valueX_Multiplier,
                                                                    ref bool bY_Multiplier, ref float valueY_Multiplier,
                                                                    ref bool bCenter_X, ref float valueCenter_X,
                                                                    ref bool bCenter_Y, ref float valueCenter_Y,
                                                                    ref bool bScale, ref float valueScale)
        {
            if (postVolume == null || postVolume.profile.HasSettings<LensDistortion>() == false)
            {
                return false;
            }
            LensDistortion get = postVolume.profile.GetSetting<LensDistortion>();
            bEnable = (bool)((ParameterOverride<bool>)(get as PostProcessEffectSettings).enabled);
            bIntensity = get.intensity.overrideState;
            valueIntensity = (float)((ParameterOverride<float>)get.intensity);
            bX_Multiplier = get.intensityX.overrideState;
            valueX_Multiplier = (float)((ParameterOverride<float>)get.intensityX);
            bY_Multiplier = get.intensityY.overrideState;
            valueY_Multiplier = (float)((ParameterOverride<float>)get.intensityY);
            bCenter_X = get.centerX.overrideState;
            valueCenter_X = (float)((ParameterOverride<float>)get.centerX);
            bCenter_Y = get.centerY.overrideState;
            valueCenter_Y = (float)((ParameterOverride<float>)get.centerY);
            bScale = get.scale.overrideState;
            valueScale = (float)((ParameterOverride<float>)get.scale);

            return true;
        }
        public static bool GetMotionBlurParameter(PostProcessVolume postVolume, ref bool bEnable,
                                                                    ref bool bShutterAngle, ref float valueShutterAngle,
                                                                    ref bool bSampleCount, ref int valueSampleCount)
        {
            if (postVolume == null || postVolume.profile.HasSettings<MotionBlur>() == false)
            {
                return false;
            }
            MotionBlur get = postVolume.profile.GetSetting<MotionBlur>();

            bEnable = (bool)((ParameterOverride<bool>)(get as PostProcessEffectSettings).enabled);
            bShutterAngle = get.shutterAngle.overrideState;
            valueShutterAngle = (float)((ParameterOverride<float>)get.shutterAngle);
            bSampleCount = get.sampleCount.overrideState;
            valueSampleCount = (int)((ParameterOverride<int>)get.sampleCount);
            return true;
        }
        public static bool GetScreenSpaceReflectionPresetParameter(PostProcessVolume postVolume, ref bool bEnable,
                                                                    ref bool bPreset, ref UInt32 valuePreset,
                                                                    ref bool bMaximumMarchDistance, ref float valueMaximumMarchDistance,
                                                                    ref bool bDistanceFade, ref float valueDistanceFade,
                                                                    ref bool bVignette, ref float valueVignette)
        {
            if (postVolume == null || postVolume.profile.HasSettings<ScreenSpaceReflections>() == false)
            {
                return false;
            }
            ScreenSpaceReflections get = postVolume.profile.GetSetting<ScreenSpaceReflections>();

            bEnable = (bool)((ParameterOverride<bool>)(get as PostProcessEffectSettings).enabled);
            bPreset = get.preset.overrideState;
            valuePreset = (UInt32)get.preset.value;
            bMaximumMarchDistance = get.maximumMarchDistance.overrideState;
            valueMaximumMarchDistance = (float)((ParameterOverride<float>)get.maximumMarchDistance);
            bDistanceFade = get.distanceFade.overrideState;
            valueDistanceFade = (float)((ParameterOverride<float>)get.distanceFade);
            bVignette = get.vignette.overrideState;
            valueVignette = (float)((ParameterOverride<float>)get.vignette);
            return true;
        }
        public static bool GetVignetteParameter(PostProcessVolume postVolume, ref bool bEnable, 
                                                                    ref bool bMode, ref UInt32 valueMode,
                                                                    ref bool bColor, ref Color valueColor,
                                                                    ref bool bCenter, ref Vector2 valueCenter,
                                                                    ref bool bIntensity, ref float valueIntensity,
                                                                    ref bool bSmoothness, ref float valueSmoothness,
                                                                    ref bool bRoundness, ref float valueRoundness,
                                                                    ref bool bRounded, ref bool valueRounded)
        {
            if (postVolume == null || postVolume.profile.HasSettings<Vignette>() == false)
            {
                return false;
            }
            Vignette get = postVolume.profile.GetSetting<Vignette>();
            bEnable = (bool)((ParameterOverride<bool>)(get as PostProcessEffectSettings).enabled);
            bMode = get.mode.overrideState;
            valueMode = (UInt32)get.mode.value;
            bColor = get.color.overrideState;
            valueColor = (Color)((ParameterOverride<Color>)get.color);
            bCenter = get.center.overrideState;
            valueCenter = (Vector2)((ParameterOverride<Vector2>)get.center);
            bIntensity = get.intensity.overrideState;
            valueIntensity = (float)((ParameterOverride<float>)get.intensity);
            bSmoothness = get.smoothness.overrideState;
            valueSmoothness = (float)((ParameterOverride<float>)get.smoothness);
            bRoundness = get.roundness.overrideState;
            valueRoundness = (float)((ParameterOverride<float>)get.roundness);
            bRounded = get.rounded.overrideState;
            valueRounded = (bool)((ParameterOverride<bool>)get.rounded);
            return true;
        }
        

        // ******************************************
        // Exec
        // ******************************************
        private static void ExecAmbientOcculusion(PostProcessVolume postVolume, bool bEnable,
                                                    bool bMode, UInt32 valueMode,
                                                    bool bIntensity, float valueIntensity,
                                                    bool bThicknessModifier, float valueThicknessModifier,
                                                    bool bColor, UnityEngine.Color valueColor,
                                                    bool bAmbientOnly, bool valueAmbientOnly)
        {
            if (postVolume != null && postVolume.profile.HasSettings<AmbientOcclusion>() == true)
            {
                AmbientOcclusion mChangeAmbientOccl = postVolume.profile.GetSetting<AmbientOcclusion>();

                // Enable
                (mChangeAmbientOccl as PostProcessEffectSettings).enabled.overrideState = true;
                (mChangeAmbientOccl as PostProcessEffectSettings).enabled.value = bEnable;

                mChangeAmbientOccl.mode.overrideState = bMode;
                mChangeAmbientOccl.mode.value = (AmbientOcclusionMode)valueMode;

                mChangeAmbientOccl.intensity.overrideState = bIntensity;
                mChangeAmbientOccl.intensity.value = valueIntensity;

                mChangeAmbientOccl.thicknessModifier.overrideState = bThicknessModifier;
                mChangeAmbientOccl.thicknessModifier.value = valueThicknessModifier;

                mChangeAmbientOccl.color.overrideState = bColor;
                mChangeAmbientOccl.color.value = valueColor;

                mChangeAmbientOccl.ambientOnly.overrideState = bAmbientOnly;
                mChangeAmbientOccl.ambientOnly.value = valueAmbientOnly;
            }
        }

        private static void ExecPostProcessAutoExposure(PostProcessVolume postVolume, bool bEnable, 
                                                                            bool bFiltering, UnityEngine.Vector2 valueFiltering,
                                                                            bool bMinimum, float valueMinimum,
                                                                            bool bMaximum, float valueMaximum,
                                                                            bool bExposureCompensation, float valueExposureCompensation,
                                                                            bool bType, UInt32 valueType,
                                                                            bool bSpeedUp, float valueSpeedUp,
                                                                            bool bSpeedDown, float valueSpeedDown)
        {
            if (postVolume != null && postVolume.profile.HasSettings<AutoExposure>() == true)
            {
                AutoExposure get = postVolume.profile.GetSetting<AutoExposure>();
                (get as PostProcessEffectSettings).enabled.overrideState = true;
                (get as PostProcessEffectSettings).enabled.value = bEnable;
                get.filtering.overrideState = bFiltering;
                get.filtering.value = valueFiltering;
                get.minLuminance.overrideState = bMinimum;
                get.minLuminance.value = valueMinimum;
                get.maxLuminance.overrideState = bMaximum;
                get.maxLuminance.value = valueMaximum;
                get.keyValue.overrideState = bExposureCompensation;
                get.keyValue.value = valueExposureCompensation;
                get.eyeAdaptation.overrideState = bType;
                get.eyeAdaptation.value = (EyeAdaptation)valueType;
                get.speedUp.overrideState = bSpeedUp;
                get.speedUp.value = valueSpeedUp;
                get.speedDown.overrideState = bSpeedDown;
                get.speedDown.value = valueSpeedDown;
            }

        }

        private static void ExecPostProcessBloom(PostProcessVolume postVolume, bool bEnable, 
                                                                            bool bIntensity, float valueIntensity,
                                                                            bool bThreshold, float valueThreshold,
                                                                            bool bSoftKnee, float valueSoftKnee,
                                                                            bool bClamp, float valueClamp,
                                                                            bool bDiffusion, float valueDiffusion,
                                                                            bool bAnamorphicRatio, float valueAnamorphicRatio,
                                                                            bool bColor, Color valueColor,
                                                                            bool bFastMode, bool valueFastMode)
        {
            if (postVolume != null && postVolume.profile.HasSettings<Bloom>() == true)
            {
                Bloom set = postVolume.profile.GetSetting<Bloom>();
                (set as PostProcessEffectSettings).enabled.overrideState = true;
                (set as PostProcessEffectSettings).enabled.value = bEnable;
                set.intensity.overrideState = bIntensity;
                set.intensity.value = valueIntensity;
                set.threshold.overrideState = bThreshold;
                set.threshold.value = valueThreshold;
                set.softKnee.overrideState = bSoftKnee;
                set.softKnee.value = valueSoftKnee;
                set.clamp.overrideState = bClamp;
                set.clamp.value = valueClamp;
                set.diffusion.overrideState = bDiffusion;
                set.diffusion.value = valueDiffusion;
                set.anamorphicRatio.overrideState = bAnamorphicRatio;
                set.anamorphicRatio.value = valueAnamorphicRatio;
                set.color.overrideState = bColor;
                set.color.value = valueColor;
                set.fastMode.overrideState = bFastMode;
                set.fastMode.value = valueFastMode;
            }
        }
        private static void ExecPostProcessChromaticAberration(PostProcessVolume postVolume, bool bEnable,
                                                                            bool bIntensity, float valueIntensity,
                                                                            bool bFastMode, bool valueFastMode)
        {
            if (postVolume != null && postVolume.profile.HasSettings<ChromaticAberration>() == true)
            {
                ChromaticAberration get = postVolume.profile.GetSetting<ChromaticAberration>();
                (get as PostProcessEffectSettings).enabled.overrideState = true;
                (get as PostProcessEffectSettings).enabled.value = bEnable;
                get.intensity.overrideState = bIntensity;
                get.intensity.value = valueIntensity;
                get.fastMode.overrideState = bFastMode;
                get.fastMode.value = valueFastMode;
            }

        }
        private static void ExecDepthOfField(PostProcessVolume postVolume, bool bEnable,
                                                                            bool bFocusDistance, float valueFocusDistance,
                                                                            bool bAperture, float valueAperture,
                                                                            bool bFocalLength, float valueFocalLength,
                                                                            bool bMaxBlurSize, UInt32 valueMaxBlurSize)
        {
            if (postVolume != null && postVolume.profile.HasSettings<DepthOfField>() == true)
            {
                DepthOfField get = postVolume.profile.GetSetting<DepthOfField>();
                (get as PostProcessEffectSettings).enabled.overrideState = true;
                (get as PostProcessEffectSettings).enabled.value = bEnable;
                get.focusDistance.overrideState = bFocusDistance;
                get.focusDistance.value = valueFocusDistance;
                get.aperture.overrideState = bAperture;
                get.aperture.value = valueAperture;
                get.focalLength.overrideState = bFocalLength;
                get.focalLength.value = valueFocalLength;
                get.kernelSize.overrideState = bMaxBlurSize;
                get.kernelSize.value = (KernelSize)valueMaxBlurSize;
            }

        }
        private static void ExecPostProcessGrain(PostProcessVolume postVolume, bool bEnable, 
                                                                            bool bColored, bool valueColored,
                                                                            bool bIntensity, float valueIntensity,
                                                                            bool bSize, float valueSize,
                                                                            bool bLuminanceContribution, float valueLuminanceContribution)
        {
            if (postVolume != null && postVolume.profile.HasSettings<Grain>() == true)
            {
                Grain get = postVolume.profile.GetSetting<Grain>();
                (get as PostProcessEffectSettings).enabled.overrideState = true;
                (get as PostProcessEffectSettings).enabled.value = bEnable;
                get.colored.overrideState = bColored;
                get.colored.value = valueColored;
                get.intensity.overrideState = bIntensity;
                get.intensity.value = valueIntensity;
                get.size.overrideState = bSize;
                get.size.value = valueSize;
                get.lumContrib.overrideState = bLuminanceContribution;
                get.lumContrib.value = valueLuminanceContribution;
            }
        }
        private static void ExecPostProcessLensDistortion(PostProcessVolume postVolume, bool bEnable,
                                                                            bool bIntensity, float valueIntensity,
                                                                            bool bX_Multiplier, float valueX_Multiplier,
                                                                            bool bY_Multiplier, float valueY_Multiplier,
                                                                            bool bCenter_X, float valueCenter_X,
                                                                            bool bCenter_Y, float valueCenter_Y,
                                                                            bool bScale, float valueScale)
        {
            if (postVolume != null && postVolume.profile.HasSettings<LensDistortion>() == true)
            {
                LensDistortion get = postVolume.profile.GetSetting<LensDistortion>();
                (get as PostProcessEffectSettings).enabled.overrideState = true;
                (get as PostProcessEffectSettings).enabled.value = bEnable;
                get.intensity.overrideState = bIntensity;
                get.intensity.value = valueIntensity;
                get.intensityX.overrideState = bX_Multiplier;
                get.intensityX.value = valueX_Multiplier;
                get.intensityY.overrideState = bY_Multiplier;
                get.intensityY.value = valueY_Multiplier;
                get.centerX.overrideState = bCenter_X;
                get.centerX.value = valueCenter_X;
                get.centerY.overrideState = bCenter_Y;
                get.centerY.value = valueCenter_Y;
                get.scale.overrideState = bScale;
                get.scale.value = valueScale;
            }
        }
        private static void ExecPostProcessMotionBlur(PostProcessVolume postVolume, bool bEnable,
                                                                            bool bShutterAngle, float valueShutterAngle,
                                                                            bool bSampleCount, int valueSampleCount)
        {
            if (postVolume != null && postVolume.profile.HasSettings<MotionBlur>() == true)
            {
                MotionBlur get = postVolume.profile.GetSetting<MotionBlur>();
                (get as PostProcessEffectSettings).enabled.overrideState = true;
                (get as PostProcessEffectSettings).enabled.value = bEnable;
                get.shutterAngle.overrideState = bShutterAngle;
                get.shutterAngle.value = valueShutterAngle;
                get.sampleCount.overrideState = bSampleCount;
                get.sampleCount.value = valueSampleCount;
            }

        }
        private static void ExecScreenSpaceReflections(PostProcessVolume postVolume, bool bEnable,
                                                                            bool bPreset, UInt32 valuePreset,
                                                                            bool bMaximumMarchDistance, float valueMaximumMarchDistance,
                                                                            bool bDistanceFade, float valueDistanceFade,
                                                                            bool bVignette, float valueVignette)
        {
            if (postVolume != null && postVolume.profile.HasSettings<ScreenSpaceReflections>() == true)
            {
                ScreenSpaceReflections get = postVolume.profile.GetSetting<ScreenSpaceReflections>();
                (get as PostProcessEffectSettings).enabled.overrideState = true;
                (get as PostProcessEffectSettings).enabled.value = bEnable;
                get.preset.overrideState = bPreset;
                get.preset.value = (ScreenSpaceReflectionPreset)valuePreset;
                get.maximumMarchDistance.overrideState = bMaximumMarchDistance;
                get.maximumMarchDistance.value = valueMaximumMarchDistance;
                get.distanceFade.overrideState = bDistanceFade;
                get.distanceFade.value = valueDistanceFade;
                get.vignette.overrideState = bVignette;
                get.vignette.value = valueVignette;
            }
        }
    }
}
