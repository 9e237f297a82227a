/*
 * Moves post-processing settings between three places: a Unity PostProcessVolume, an
 * IW_GimmickAction_PostProcess, and a byte buffer used for synchronization.
 * CopyFromPostProcessVolume reads a volume's profile into the action. OperatePostProcess takes an
 * action and either serializes it through SetSendData and SendSynchronize, or applies it to the
 * volume through SetCallPostProcess. Every effect follows one pattern: declare flag-and-value
 * locals with defaults, fill them by ref from a getter, then pass them in the same order to a
 * setter, an Exec method or a Send helper. On the apply and send paths, the action's
 * postProcessTarget bit mask selects the effects. The send path writes a 13-byte header and then
 * the selected blocks, and the Send helpers share one byte counter passed by ref.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Global;
using IwSdk.Component.Player;
using UnityEngine;
using IW_PostProcessingType = IwSdk.Component.Gimmick.Action.IW_GimmickAction_PostProcess.PostProcessTargetFlag;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Copies every effect that the volume's profile contains into the action. Each effect is
        /// only read when the profile has settings of that type, so effects missing from the
        /// profile leave the action's stored values for them unchanged. A null volume leaves the
        /// action untouched.
        /// </summary>
        public static void CopyFromPostProcessVolume(UnityEngine.Rendering.PostProcessing.PostProcessVolume postVolume, IW_GimmickAction_PostProcess action)
        {
            // This is the only early exit. Past it, every section calls HasSettings on
            // postVolume.profile and stands on its own, so an effect missing from the profile does
            // not stop later effects from being copied.
            if (postVolume == null)
            {
                return;
            }

            #region AmbientOcclusion
            // Each flag and value pair below starts at a neutral default. The getter overwrites
            // them through ref. The action is only updated when the getter reports success.
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.AmbientOcclusion>())
            {
                // In every group, a b-prefixed flag says whether the matching parameter is
                // overridden. The value next to it is carried along with the flag either way.
                bool bEnable = false;
                // The mode is carried as a raw uint rather than an enum. That matches the uint
                // that SetAmbientOcculusion takes, and the value SendAmbientOcclusion later writes
                // with set_u32.
                bool bMode = false;
                uint valueMode = 0;
	            bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bThicknessModifier = false;
                float valueThicknessModifier = 0.0f;
                bool bColor = false;
                // If the getter returns false, the setter below is skipped. So this black default
                // can reach the action only if the getter returns true without writing the color.
                Color valueColor = Color.black;
                bool bAmbientOnly = false;
                // valueAmectualmbientOnly is the value paired with bAmbientOnly. It goes to the
                // action in the last argument position, right after its flag.
                bool valueAmectualmbientOnly = false;
                // The getter receives the volume itself rather than its profile, plus all eleven
                // locals by ref: bEnable, then the mode, intensity, thickness modifier, color and
                // ambient-only pairs, in that order.
                if (GetAmbientOcculusionParam(postVolume, ref bEnable, ref bMode, ref valueMode, ref bIntensity, ref valueIntensity, ref bThicknessModifier, ref valueThicknessModifier, ref bColor, ref valueColor, ref bAmbientOnly, ref valueAmectualmbientOnly))
                {
                    // The argument order here has to match the getter's order. Swapping two
                    // neighbours of the same type, such as two floats, would still compile but
                    // would move a value into the wrong parameter.
                    action.SetAmbientOcculusion(bEnable, bMode, valueMode, bIntensity, valueIntensity, bThicknessModifier, valueThicknessModifier, bColor, valueColor, bAmbientOnly, valueAmectualmbientOnly);
                }
            }
            #endregion

            #region PostProcessAutoExposure
            // Auto exposure uses fifteen locals: bEnable, the filtering flag with its vector, and
            // then six flag-and-value pairs.
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.AutoExposure>())
            {
	            bool bEnable = false;
                bool bFiltering = false;
                // Filtering is a Vector2, so one flag covers two numbers. It starts at (0, 0)
                // until the getter writes it.
                Vector2 valueFiltering = Vector2.zero;
                bool bMinimum = false;
                float valueMinimum = 0.0f;
                bool bMaximum = false;
                float valueMaximum = 0.0f;
                bool bExposureCompensation = false;
                float valueExposureCompensation = 0.0f;
                bool bType = false;
                // The exposure type travels as a uint, like the ambient occlusion mode, so it
                // stays an integer through the action and the send path.
                uint valueType = 0;
                bool bSpeedUp = false;
                float valueSpeedUp = 0.0f;
                bool bSpeedDown = false;
                float valueSpeedDown = 0.0f;
                // This result is checked, as for ambient occlusion, bloom and chromatic
                // aberration. A failed read leaves the action's stored auto exposure values as
                // they were.
                if (GetAutoExposureParam(postVolume, ref bEnable, ref bFiltering, ref valueFiltering, ref bMinimum, ref valueMinimum, ref bMaximum, ref valueMaximum, ref bExposureCompensation, ref valueExposureCompensation, ref bType, ref valueType, ref bSpeedUp, ref valueSpeedUp, ref bSpeedDown, ref valueSpeedDown))
                {
                    action.SetAutoExposureParameter(bEnable, bFiltering, valueFiltering, bMinimum, valueMinimum, bMaximum, valueMaximum, bExposureCompensation, valueExposureCompensation, bType, valueType, bSpeedUp, valueSpeedUp, bSpeedDown, valueSpeedDown);
                }
            }
            #endregion

            #region PostProcessBloom
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.Bloom>())
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bThreshold = false;
                float valueThreshold = 0.0f;
                bool bSoftKnee = false;
                float valueSoftKnee = 0.0f;
                bool bClamp = false;
                float valueClamp = 0.0f;
                bool bDiffusion = false;
                float valueDiffusion = 0.0f;
                bool bAnamorphicRatio = false;
                float valueAnamorphicRatio = 0.0f;
                bool bColor = false;
                Color valueColor = Color.white;
                bool bFastMode = false;
                bool valueFastMode = false;
                // Seventeen locals go in as enable, six flag-and-float pairs, the color pair and
                // the fast mode pair. SetBloomParameter receives them in that same order.
                if (GetPostProcessBloomParam(postVolume, ref bEnable, ref bIntensity, ref valueIntensity, ref bThreshold, ref valueThreshold, ref bSoftKnee, ref valueSoftKnee, ref bClamp, ref valueClamp, ref bDiffusion, ref valueDiffusion, ref bAnamorphicRatio, ref valueAnamorphicRatio, ref bColor, ref valueColor, ref bFastMode, ref valueFastMode))
                {
                    action.SetBloomParameter(bEnable, bIntensity, valueIntensity, bThreshold, valueThreshold, bSoftKnee, valueSoftKnee, bClamp, valueClamp, bDiffusion, valueDiffusion, bAnamorphicRatio, valueAnamorphicRatio, bColor, valueColor, bFastMode, valueFastMode);
                }
            }
            #endregion

            #region PostProcessChromaticAberration
            // Chromatic aberration has the fewest locals of any section: enable, the intensity
            // pair and the fast mode pair.
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.ChromaticAberration>())
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bFastMode = false;
                bool valueFastMode = false;
                // Both the flag and the value for fast mode are booleans, so this effect carries
                // no color or vector at all.
                if (GetChromaticAberrationParameter(postVolume, ref bEnable, ref bIntensity, ref valueIntensity, ref bFastMode, ref valueFastMode))
                {
                    action.SetChromaticAberrationParameter(bEnable, bIntensity, valueIntensity, bFastMode, valueFastMode);
                }
            }
            #endregion

            #region PostProcessDepthOfField
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.DepthOfField>())
            {
                bool bEnable = false;
                bool bFocusDistance = false;
                float valueFocusDistance = 0.0f;
                bool bAperture = false;
                float valueAperture = 0.0f;
                bool bFocalLength = false;
                float valueFocalLength = 0.0f;
                bool bMaxBlurSize = false;
                // Max blur size is a uint, not a float, on every path in this file: here, in
                // SetCallPostProcess, and in the depth-of-field send block.
                uint valueMaxBlurSize = 0;
                // From here on, the getter's return value is not checked. The action is set with
                // whatever the getter left in the locals, including the defaults when nothing was
                // written.
                GetDepthOfFieldParameter(postVolume, ref bEnable, ref bFocusDistance, ref valueFocusDistance, ref bAperture, ref valueAperture, ref bFocalLength, ref valueFocalLength, ref bMaxBlurSize, ref valueMaxBlurSize);
                // Grain, lens distortion, motion blur, screen space reflections and vignette below
                // follow the same pattern. The setter runs whenever the profile has the settings,
                // whatever the getter returns.
                action.SetDepthOfFieldParameter(bEnable, bFocusDistance, valueFocusDistance, bAperture, valueAperture, bFocalLength, valueFocalLength, bMaxBlurSize, valueMaxBlurSize);
            }
            #endregion

            #region PostProcessGrain
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.Grain>())
            {
                bool bEnable = false;
                // Grain has two flags with no value beside them, bColored and
                // bLuminanceContribution. The size, intensity and bLum_contrib pairs follow them.
                bool bColored = false;
                bool bLuminanceContribution = false;
                bool bSize = false;
                float valueSize = 0.0f;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bLum_contrib = false;
                float valueLum_contrib = 0.0f;
                GetGrainParameter(postVolume, ref bEnable, ref bColored, ref bLuminanceContribution, ref bSize, ref valueSize, ref bIntensity, ref valueIntensity, ref bLum_contrib, ref valueLum_contrib);
                action.SetGrainParameter(bEnable, bColored, bLuminanceContribution, bSize, valueSize, bIntensity, valueIntensity, bLum_contrib, valueLum_contrib);
            }
            #endregion

            #region PostProcessLensDistortion
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.LensDistortion>())
            {
                bool bEnable = false;
                // Lens distortion carries six flag-and-float pairs after bEnable: intensity, X and
                // Y intensity, X and Y center, and scale. That makes thirteen locals in all.
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bIntensityX = false;
                float valueIntensityX = 0.0f;
                bool bIntensityY = false;
                float valueIntensityY = 0.0f;
                bool bCenterX = false;
                float valueCenterX = 0.0f;
                bool bCenterY = false;
                float valueCenterY = 0.0f;
                bool bScale = false;
                float valueScale = 0.0f;
                GetLensDistortionParameter(postVolume, ref bEnable, ref bIntensity, ref valueIntensity, ref bIntensityX, ref valueIntensityX, ref bIntensityY, ref valueIntensityY, ref bCenterX, ref valueCenterX, ref bCenterY, ref valueCenterY, ref bScale, ref valueScale);
                action.SetLensDistortionParameter(bEnable, bIntensity, valueIntensity, bIntensityX, valueIntensityX, bIntensityY, valueIntensityY, bCenterX, valueCenterX, bCenterY, valueCenterY, bScale, valueScale);
            }
            #endregion

            #region PostProcessMotionBlur
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.MotionBlur>())
            {
                bool bEnable = false;
                bool bShutterAngle = false;
                float valueShutterAngle = 0.0f;
                bool bSampleCount = false;
                // The sample count is the only signed int among the values in this file. The other
                // integer values (modes, type, max blur size, preset) are uint.
                int valueSampleCount = 0;
                GetMotionBlurParameter(postVolume, ref bEnable, ref bShutterAngle, ref valueShutterAngle, ref bSampleCount, ref valueSampleCount);
                action.SetMotionBlurParameter(bEnable, bShutterAngle, valueShutterAngle, bSampleCount, valueSampleCount);
            }
            #endregion

            #region PostProcessScreenSpaceReflectionPreset
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.ScreenSpaceReflections>())
            {
                bool bEnable = false;
                bool bPreset = false;
                // The preset is kept as a uint, like the other mode-style values, and is passed on
                // unchanged.
                uint valuePreset = 0;
                bool bMaximumIterationCount = false;
                // The maximum iteration count is handled as a float here, not as an integer.
                float valueMaximumIterationCount = 0.0f;
                bool bThickness = false;
                float valueThickness = 0.0f;
                bool bMaximumMarchDistance = false;
                float valueMaximumMarchDistance = 0.0f;
                GetScreenSpaceReflectionPresetParameter(postVolume, ref bEnable, ref bPreset, ref valuePreset, ref bMaximumIterationCount, ref valueMaximumIterationCount, ref bThickness, ref valueThickness, ref bMaximumMarchDistance, ref valueMaximumMarchDistance);
                action.SetScreenSpaceReflectionPresetParameter(bEnable, bPreset, valuePreset, bMaximumIterationCount, valueMaximumIterationCount, bThickness, valueThickness, bMaximumMarchDistance, valueMaximumMarchDistance);
            }
            #endregion

            #region PostProcessVignette
            if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.Vignette>())
            {
                bool bEnable = false;
                bool bMode = false;
                uint valueMode = 0;
                bool bColor = false;
                Color valueColor = Color.black;
                bool bCenter = false;
                // The default vignette center is the middle of the screen, (0.5, 0.5).
                Vector2 valueCenter = Vector2.one * 0.5f;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bRoundness = false;
                float valueRoundness = 0.0f;
                bool bSmoothness = false;
                float valueSmoothness = 0.0f;
                // bMaskTexture and bOpacity are flags with no value next to them, so only their
                // override state is copied into the action.
                bool bMaskTexture = false;
                bool bOpacity = false;
                // Vignette passes fifteen locals, the longest list among the sections whose getter
                // result is not checked.
                GetVignetteParameter(postVolume, ref bEnable, ref bMode, ref valueMode, ref bColor, ref valueColor, ref bCenter, ref valueCenter, ref bIntensity, ref valueIntensity, ref bRoundness, ref valueRoundness, ref bSmoothness, ref valueSmoothness, ref bMaskTexture, ref bOpacity);
                action.SetVignetteParameter(bEnable, bMode, valueMode, bColor, valueColor, bCenter, valueCenter, bIntensity, valueIntensity, bRoundness, valueRoundness, bSmoothness, valueSmoothness, bMaskTexture, bOpacity);
            }
            #endregion
        }

        /// <summary>
        /// Applies the action to the given volume on this client only. Each effect runs only when
        /// its bit is set in postProcessTarget. Effects run in a fixed order, but each one only
        /// touches its own settings.
        /// </summary>
        void SetCallPostProcess(IW_GimmickBase gimmic, UnityEngine.Rendering.PostProcessing.PostProcessVolume postVolume, IW_GimmickSynchronize sync, IW_GimmickAction_PostProcess action)
        {
            #region AmbientOcclusion
            // postProcessTarget is a bit mask. Several effects can be selected at once, and an
            // effect whose bit is clear is skipped completely.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.AmbientOcclusion) != 0)
            {
                // The apply path reads back from the action through its Get methods, which mirror
                // the Set calls in CopyFromPostProcessVolume. It then hands the values, together
                // with the volume, to the matching Exec method.
                bool bEnable = false;
                bool bMode = false;
                uint valueMode = 0;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bThicknessModifier = false;
                float valueThicknessModifier = 0.0f;
                bool bColor = false;
                Color valueColor = Color.black;
                bool bAmbientOnly = false;
                bool valueAmbientOnly = false;
                // No return value is checked here. Every selected effect reaches its Exec call,
                // carrying the local default for any value the getter does not write.
                action.GetAmbientOcculusion(ref bEnable, ref bMode, ref valueMode, ref bIntensity, ref valueIntensity, ref bThicknessModifier, ref valueThicknessModifier, ref bColor, ref valueColor, ref bAmbientOnly, ref valueAmbientOnly);
                // gimmic and sync are not passed on. Each Exec call gets only the volume and the
                // values.
                ExecAmbientOcculusion(postVolume, bEnable, bMode, valueMode, bIntensity, valueIntensity, bThicknessModifier, valueThicknessModifier, bColor, valueColor, bAmbientOnly, valueAmbientOnly);
            }
            #endregion

            #region AutoExposure
            // Both the mask and the flag are cast to uint, and a non-zero AND selects the section.
            // A flag value that covered several bits would run this section when any one of them
            // is set.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.AutoExposure) != 0)
            {
                bool bEnable = false;
                bool bFiltering = false;
                Vector2 valueFiltering = Vector2.zero;
                bool bMinimum = false;
                float valueMinimum = 0.0f;
                bool bMaximum = false;
                float valueMaximum = 0.0f;
                bool bExposureCompensation = false;
                float valueExposureCompensation = 0.0f;
                bool bType = false;
                uint valueType = 0;
                bool bSpeedUp = false;
                float valueSpeedUp = 0.0f;
                bool bSpeedDown = false;
                float valueSpeedDown = 0.0f;
                action.GetAutoExposure(ref bEnable, ref bFiltering, ref valueFiltering, ref bMinimum, ref valueMinimum, ref bMaximum, ref valueMaximum, ref bExposureCompensation, ref valueExposureCompensation, ref bType, ref valueType, ref bSpeedUp, ref valueSpeedUp, ref bSpeedDown, ref valueSpeedDown);
                ExecPostProcessAutoExposure(postVolume, bEnable, bFiltering, valueFiltering, bMinimum, valueMinimum, bMaximum, valueMaximum, bExposureCompensation, valueExposureCompensation, bType, valueType, bSpeedUp, valueSpeedUp, bSpeedDown, valueSpeedDown);
            }
            #endregion

            #region PostProcessBloom
            // Bloom uses the same seventeen-value order here as in CopyFromPostProcessVolume and
            // the send path.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.Bloom) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bThreshold = false;
                float valueThreshold = 0.0f;
                bool bShutterAngle = false;
                float valueSoftKnee = 0.0f;
                bool bClamp = false;
                float valueClamp = 0.0f;
                bool bDiffusion = false;
                float valueDiffusion = 0.0f;
                bool bAnamorphicRatio = false;
                float valueAnamorphicRatio = 0.0f;
                bool bColor = false;
                // Bloom color defaults to white here, while ambient occlusion and vignette default
                // to black. These defaults only matter if the getter leaves the value untouched.
                Color valueColor = Color.white;
                bool bFastMode = false;
                bool valueFastMode = false;
                action.GetBloomParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bThreshold, ref valueThreshold, ref bShutterAngle, ref valueSoftKnee, ref bClamp, ref valueClamp, ref bDiffusion, ref valueDiffusion, ref bAnamorphicRatio, ref valueAnamorphicRatio, ref bColor, ref valueColor, ref bFastMode, ref valueFastMode);
                ExecPostProcessBloom(postVolume, bEnable, bIntensity, valueIntensity, bThreshold, valueThreshold, bShutterAngle, valueSoftKnee, bClamp, valueClamp, bDiffusion, valueDiffusion, bAnamorphicRatio, valueAnamorphicRatio, bColor, valueColor, bFastMode, valueFastMode);
            }
            #endregion

            #region PostProcessChromaticAberration
            // Selecting chromatic aberration alone skips every other section, so only its settings
            // on the volume can change in this call.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.ChromaticAberration) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bFastMode = false;
                bool valueFastMode = false;
                action.GetChromaticAberrationParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bFastMode, ref valueFastMode);
                ExecPostProcessChromaticAberration(postVolume, bEnable, bIntensity, valueIntensity, bFastMode, valueFastMode);
            }
            #endregion

            #region PostProcessDepthOfField
            // For depth of field, as for every other section, the values go straight from the
            // action getter to the Exec call with no check or conversion in between.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.DepthOfField) != 0)
            {
                bool bEnable = false;
                bool bFocusDistance = false;
                float valueFocusDistance = 0.0f;
                bool bAperture = false;
                float valueAperture = 0.0f;
                bool bFocalLength = false;
                float valueFocalLength = 0.0f;
                bool bMaxBlurSize = false;
                uint valueMaxBlurSize = 0;
                action.GetDepthOfFieldParameter(ref bEnable, ref bFocusDistance, ref valueFocusDistance, ref bAperture, ref valueAperture, ref bFocalLength, ref valueFocalLength, ref bMaxBlurSize, ref valueMaxBlurSize);
                ExecDepthOfField(postVolume, bEnable, bFocusDistance, valueFocusDistance, bAperture, valueAperture, bFocalLength, valueFocalLength, bMaxBlurSize, valueMaxBlurSize);
            }
            #endregion

            #region PostProcessGrain
            // Grain's two value-less flags, bColored and bLuminanceContribution, pass through in
            // the same positions as in the Copy and send paths.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.Grain) != 0)
            {
                bool bEnable = false;
                bool bColored = false;
                bool bLuminanceContribution = false;
                bool bSize = false;
                float valueSize = 0.0f;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bLum_contrib = false;
                float valueLum_contrib = 0.0f;
                action.GetGrainParameter(ref bEnable, ref bColored, ref bLuminanceContribution, ref bSize, ref valueSize, ref bIntensity, ref valueIntensity, ref bLum_contrib, ref valueLum_contrib);
                ExecPostProcessGrain(postVolume, bEnable, bColored, bLuminanceContribution, bSize, valueSize, bIntensity, valueIntensity, bLum_contrib, valueLum_contrib);
            }
            #endregion

            #region PostProcessLensDistortion
            // Lens distortion reads and applies all six flag-and-float pairs together, even when
            // only one of them is overridden.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.LensDistortion) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bIntensityX = false;
                float valueIntensityX = 0.0f;
                bool bIntensityY = false;
                float valueIntensityY = 0.0f;
                bool bCenterX = false;
                float valueCenterX = 0.0f;
                bool bCenterY = false;
                float valueCenterY = 0.0f;
                bool bScale = false;
                float valueScale = 0.0f;
                action.GetLensDistortionParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bIntensityX, ref valueIntensityX, ref bIntensityY, ref valueIntensityY, ref bCenterX, ref valueCenterX, ref bCenterY, ref valueCenterY, ref bScale, ref valueScale);
                ExecPostProcessLensDistortion(postVolume, bEnable, bIntensity, valueIntensity, bIntensityX, valueIntensityX, bIntensityY, valueIntensityY, bCenterX, valueCenterX, bCenterY, valueCenterY, bScale, valueScale);
            }
            #endregion

            #region PostProcessMotionBlur
            // The sample count keeps its signed int type from the action all the way to
            // ExecPostProcessMotionBlur.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.MotionBlur) != 0)
            {
                bool bEnable = false;
                bool bShutterAngle = false;
                float valueShutterAngle = 0.0f;
                bool bSampleCount = false;
                int valueSampleCount = 0;
                action.GetMotionBlurParameter(ref bEnable, ref bShutterAngle, ref valueShutterAngle, ref bSampleCount, ref valueSampleCount);
                ExecPostProcessMotionBlur(postVolume, bEnable, bShutterAngle, valueShutterAngle, bSampleCount, valueSampleCount);
            }
            #endregion

            #region PostProcessScreenSpaceReflectionPreset
            // The preset stays a uint from the action getter to ExecScreenSpaceReflections,
            // matching the Copy path.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.ScreenSpaceReflectionPreset) != 0)
            {
                bool bEnable = false;
                bool bPreset = false;
                uint valuePreset = 0;
                bool bMaximumIterationCount = false;
                float valueMaximumIterationCount = 0.0f;
                bool bThickness = false;
                float valueThickness = 0.0f;
                bool bMaximumMarchDistance = false;
                float valueMaximumMarchDistance = 0.0f;
                action.GetScreenSpaceReflectionPresetParameter(ref bEnable, ref bPreset, ref valuePreset, ref bMaximumIterationCount, ref valueMaximumIterationCount, ref bThickness, ref valueThickness, ref bMaximumMarchDistance, ref valueMaximumMarchDistance);
                ExecScreenSpaceReflections(postVolume, bEnable, bPreset, valuePreset, bMaximumIterationCount, valueMaximumIterationCount, bThickness, valueThickness, bMaximumMarchDistance, valueMaximumMarchDistance);
            }
            #endregion

            #region PostProcessVignette
            // Vignette is the last section, so its Exec call runs after any other selected effect
            // has been applied in this call.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.Vignette) != 0)
            {
                bool bEnable = false;
                bool bMode = false;
                uint valueMode = 0;
                bool bColor = false;
                Color valueColor = Color.black;
                bool bCenter = false;
                Vector2 valueCenter = Vector2.one * 0.5f;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bRoundness = false;
                float valueRoundness = 0.0f;
                bool bSmoothness = false;
                float valueSmoothness = 0.0f;
                bool bMaskTexture = false;
                bool bOpacity = false;
                // The vignette center starts at (0.5, 0.5), so if the getter leaves it alone,
                // ExecPostProcessVignette receives the middle of the screen.
                action.GetVignetteParameter(ref bEnable, ref bMode, ref valueMode, ref bColor, ref valueColor, ref bCenter, ref valueCenter, ref bIntensity, ref valueIntensity, ref bRoundness, ref valueRoundness, ref bSmoothness, ref valueSmoothness, ref bMaskTexture, ref bOpacity);
                ExecPostProcessVignette(postVolume, bEnable, bMode, valueMode, bColor, valueColor, bCenter, valueCenter, bIntensity, valueIntensity, bRoundness, valueRoundness, bSmoothness, valueSmoothness, bMaskTexture, bOpacity);
            }
            #endregion
        }

        /// <summary>
        /// Packs the action into one buffer and hands it to SendSynchronize. The layout is a
        /// 13-byte header followed by one block per selected effect, in a fixed order. The receiver
        /// can only find each block by replaying the same mask and the same order. Reordering
        /// sections or changing any block's size breaks decoding for other participants.
        /// </summary>
        void SetSendData(IW_GimmickBase gimmic, UnityEngine.Rendering.PostProcessing.PostProcessVolume postVolume, IW_GimmickSynchronize sync, IW_GimmickAction_PostProcess action, bool isBroadCast)
        {
            // The buffer size comes from GetSynchroDataSize for PostProcess, not from the mask. It
            // has to be large enough for the header plus every block when all bits are set. The
            // writers below advance the counter without checking it against the length.
            byte[] buffer = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.PostProcess)];
            // _byteCounter is the write offset into buffer. It is shared by ref with every Send
            // helper, so after each block it points at the first byte not yet written.
            uint _byteCounter = 0;
            // The first byte is always written as true, ahead of the mask.
            MrsGen.set_bool(buffer, _byteCounter, true);
            // After this increment the counter is 1, and the mask starts at byte 1.
            _byteCounter++;

            // PostProcessType
            MrsGen.set_u32(buffer, _byteCounter, (uint)action.postProcessTarget);
            // Bytes 1..4 hold the same mask that the if tests below check, so the list of blocks
            // that follows always matches it.
            _byteCounter += 4;
            // Weight goes to bytes 5..8 and priority to bytes 9..12, both written with set_f32.
            MrsGen.set_f32(buffer, _byteCounter, action.weight);
            _byteCounter += 4;
            MrsGen.set_f32(buffer, _byteCounter, action.priority);
            // The counter is now 13, where the first selected block begins.
            _byteCounter += 4;


            #region AmbientOcclusion
            // Blocks are written only for effects whose bit is set. An unselected effect takes no
            // bytes, so the offsets of later blocks depend on the whole mask. For example, mask =
            // AmbientOcclusion | Bloom puts the ambient occlusion block at 13..43 and the bloom
            // block at 44..89.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.AmbientOcclusion) != 0)
            {
                // The locals use the same defaults as the apply path, so any value the action
                // getter leaves unwritten is sent as that default.
                bool bEnable = false;
                bool bMode = false;
                uint valueMode = 0;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bThicknessModifier = false;
                float valueThicknessModifier = 0.0f;
                bool bColor = false;
                Color valueColor = Color.black;
                bool bAmbientOnly = false;
                bool valueAmbientOnly = false;
                action.GetAmbientOcculusion(ref bEnable, ref bMode, ref valueMode, ref bIntensity, ref valueIntensity, ref bThicknessModifier, ref valueThicknessModifier, ref bColor, ref valueColor, ref bAmbientOnly, ref valueAmbientOnly);
                 // Writes 31 bytes and advances _byteCounter through ref. The next block starts
                 // right after it.
                 SendAmbientOcclusion(gimmic, sync, ref _byteCounter, buffer, bEnable, bMode, valueMode, bIntensity, valueIntensity, bThicknessModifier, valueThicknessModifier, bColor, valueColor, bAmbientOnly, valueAmbientOnly);
            }
            #endregion

            #region AutoExposure
            // With only AutoExposure set, this block starts right after the header, at 13, and
            // ends at 52.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.AutoExposure) != 0)
            {
                bool bEnable = false;
                bool bFiltering = false;
                Vector2 valueFiltering = Vector2.zero;
                bool bMinimum = false;
                float valueMinimum = 0.0f;
                bool bMaximum = false;
                float valueMaximum = 0.0f;
                bool bExposureCompensation = false;
                float valueExposureCompensation = 0.0f;
                bool bType = false;
                uint valueType = 0;
                bool bSpeedUp = false;
                float valueSpeedUp = 0.0f;
                bool bSpeedDown = false;
                float valueSpeedDown = 0.0f;
                action.GetAutoExposure(ref bEnable, ref bFiltering, ref valueFiltering, ref bMinimum, ref valueMinimum, ref bMaximum, ref valueMaximum, ref bExposureCompensation, ref valueExposureCompensation, ref bType, ref valueType, ref bSpeedUp, ref valueSpeedUp, ref bSpeedDown, ref valueSpeedDown);
                // Writes 40 bytes.
                SendPostProcessAutoExposure(gimmic, sync, ref _byteCounter, buffer, bEnable, bFiltering, valueFiltering, bMinimum, valueMinimum, bMaximum, valueMaximum, bExposureCompensation, valueExposureCompensation, bType, valueType, bSpeedUp, valueSpeedUp, bSpeedDown, valueSpeedDown);
            }
            #endregion

            #region PostProcessBloom
            // If ambient occlusion and auto exposure are both set, bloom starts at 13 + 31 + 40 =
            // 84.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.Bloom) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bThreshold = false;
                float valueThreshold = 0.0f;
                bool bSoftKnee = false;
                float valueSoftKnee = 0.0f;
                bool bClamp = false;
                float valueClamp = 0.0f;
                bool bDiffusion = false;
                float valueDiffusion = 0.0f;
                bool bAnamorphicRatio = false;
                float valueAnamorphicRatio = 0.0f;
                bool bColor = false;
                Color valueColor = Color.white;
                bool bFastMode = false;
                bool valueFastMode = false;
                action.GetBloomParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bThreshold, ref valueThreshold, ref bSoftKnee, ref valueSoftKnee, ref bClamp, ref valueClamp, ref bDiffusion, ref valueDiffusion, ref bAnamorphicRatio, ref valueAnamorphicRatio, ref bColor, ref valueColor, ref bFastMode, ref valueFastMode);
                 // Writes 46 bytes.
                 SendPostProcessBloom(gimmic, sync, ref _byteCounter, buffer, bEnable, bIntensity, valueIntensity, bThreshold, valueThreshold, bSoftKnee, valueSoftKnee, bClamp, valueClamp, bDiffusion, valueDiffusion, bAnamorphicRatio, valueAnamorphicRatio, bColor, valueColor, bFastMode, valueFastMode);
            }
            #endregion

            #region PostProcessChromaticAberration
            // Offsets keep adding up in this order. With ambient occlusion, auto exposure and
            // bloom all set, this block starts at 84 + 46 = 130 and ends at 137.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.ChromaticAberration) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bFastMode = false;
                bool valueFastMode = false;
                action.GetChromaticAberrationParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bFastMode, ref valueFastMode);
                // Writes 8 bytes.
                SendPostProcessChromaticAberration(gimmic, sync, ref _byteCounter, buffer, bEnable, bIntensity, valueIntensity, bFastMode, valueFastMode);
            }
            #endregion

            #region PostProcessDepthOfField
            // After those four blocks, depth of field would start at 138 and end at 158.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.DepthOfField) != 0)
            {
                bool bEnable = false;
                bool bFocusDistance = false;
                float valueFocusDistance = 0.0f;
                bool bAperture = false;
                float valueAperture = 0.0f;
                bool bFocalLength = false;
                float valueFocalLength = 0.0f;
                bool bMaxBlurSize = false;
                uint valueMaxBlurSize = 0;
                action.GetDepthOfFieldParameter(ref bEnable, ref bFocusDistance, ref valueFocusDistance, ref bAperture, ref valueAperture, ref bFocalLength, ref valueFocalLength, ref bMaxBlurSize, ref valueMaxBlurSize);
                // Writes 21 bytes.
                SendPostProcessDepthOfField(gimmic, sync, ref _byteCounter, buffer, bEnable, bFocusDistance, valueFocusDistance, bAperture, valueAperture, bFocalLength, valueFocalLength, bMaxBlurSize, valueMaxBlurSize);
            }
            #endregion

            #region PostProcessGrain
            // Grain receives the same gimmic, sync, counter and buffer as the blocks above, so its
            // bytes follow whatever the earlier selected blocks wrote.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.Grain) != 0)
            {
                bool bEnable = false;
                bool bColored = false;
                bool bLuminanceContribution = false;
                bool bSize = false;
                float valueSize = 0.0f;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bLum_contrib = false;
                float valueLum_contrib = 0.0f;
                action.GetGrainParameter(ref bEnable, ref bColored, ref bLuminanceContribution, ref bSize, ref valueSize, ref bIntensity, ref valueIntensity, ref bLum_contrib, ref valueLum_contrib);
                SendPostProcessGrain(gimmic, sync, ref _byteCounter, buffer, bEnable, bColored, bLuminanceContribution, bSize, valueSize, bIntensity, valueIntensity, bLum_contrib, valueLum_contrib);
            }
            #endregion

            #region PostProcessLensDistortion
            // Lens distortion writes at whatever offset the counter holds after grain, or after an
            // earlier block if grain is not selected.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.LensDistortion) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bIntensityX = false;
                float valueIntensityX = 0.0f;
                bool bIntensityY = false;
                float valueIntensityY = 0.0f;
                bool bCenterX = false;
                float valueCenterX = 0.0f;
                bool bCenterY = false;
                float valueCenterY = 0.0f;
                bool bScale = false;
                float valueScale = 0.0f;
                action.GetLensDistortionParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bIntensityX, ref valueIntensityX, ref bIntensityY, ref valueIntensityY, ref bCenterX, ref valueCenterX, ref bCenterY, ref valueCenterY, ref bScale, ref valueScale);
                SendPostProcessLensDistortion(gimmic, sync, ref _byteCounter, buffer, bEnable, bIntensity, valueIntensity, bIntensityX, valueIntensityX, bIntensityY, valueIntensityY, bCenterX, valueCenterX, bCenterY, valueCenterY, bScale, valueScale);
            }
            #endregion

            #region PostProcessMotionBlur
            // The signed sample count is handed to SendPostProcessMotionBlur with the int type it
            // has in the action.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.MotionBlur) != 0)
            {
                bool bEnable = false;
                bool bShutterAngle = false;
                float valueShutterAngle = 0.0f;
                bool bSampleCount = false;
                int valueSampleCount = 0;
                action.GetMotionBlurParameter(ref bEnable, ref bShutterAngle, ref valueShutterAngle, ref bSampleCount, ref valueSampleCount);
                SendPostProcessMotionBlur(gimmic, sync, ref _byteCounter, buffer, bEnable, bShutterAngle, valueShutterAngle, bSampleCount, valueSampleCount);
            }
            #endregion

            #region PostProcessScreenSpaceReflectionPreset
            // The preset is passed to SendScreenSpaceReflections as a uint, in the same position
            // as on the apply path.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.ScreenSpaceReflectionPreset) != 0)
            {
                bool bEnable = false;
                bool bPreset = false;
                uint valuePreset = 0;
                bool bMaximumIterationCount = false;
                float valueMaximumIterationCount = 0.0f;
                bool bThickness = false;
                float valueThickness = 0.0f;
                bool bMaximumMarchDistance = false;
                float valueMaximumMarchDistance = 0.0f;
                action.GetScreenSpaceReflectionPresetParameter(ref bEnable, ref bPreset, ref valuePreset, ref bMaximumIterationCount, ref valueMaximumIterationCount, ref bThickness, ref valueThickness, ref bMaximumMarchDistance, ref valueMaximumMarchDistance);
                SendScreenSpaceReflections(gimmic, sync, ref _byteCounter, buffer, bEnable, bPreset, valuePreset, bMaximumIterationCount, valueMaximumIterationCount, bThickness, valueThickness, bMaximumMarchDistance, valueMaximumMarchDistance);
            }
            #endregion

            #region PostProcessVignette
            // Vignette is written last. With every bit set, the buffer from GetSynchroDataSize has
            // to hold the header plus all ten blocks.
            if (((uint)action.postProcessTarget & (uint)IW_PostProcessingType.Vignette) != 0)
            {
                bool bEnable = false;
                bool bMode = false;
                uint valueMode = 0;
                bool bColor = false;
                Color valueColor = Color.black;
                bool bCenter = false;
                Vector2 valueCenter = Vector2.one * 0.5f;
                bool bIntensity = false;
                float valueIntensity = 0.0f;
                bool bRoundness = false;
                float valueRoundness = 0.0f;
                bool bSmoothness = false;
                float valueSmoothness = 0.0f;
                bool bMaskTexture = false;
                bool bOpacity = false;
                action.GetVignetteParameter(ref bEnable, ref bMode, ref valueMode, ref bColor, ref valueColor, ref bCenter, ref valueCenter, ref bIntensity, ref valueIntensity, ref bRoundness, ref valueRoundness, ref bSmoothness, ref valueSmoothness, ref bMaskTexture, ref bOpacity);
                SendPostProcessVignette(gimmic, sync, ref _byteCounter, buffer, bEnable, bMode, valueMode, bColor, valueColor, bCenter, valueCenter, bIntensity, valueIntensity, bRoundness, valueRoundness, bSmoothness, valueSmoothness, bMaskTexture, bOpacity);
            }
            #endregion

            // Sending happens once, after every selected block has been written. Any bytes past
            // the last block stay zero from the array allocation. isBroadCast is passed through
            // unchanged.
            SendSynchronize(sync, IW_GimmickActionType.PostProcess, buffer, isBroadCast);
        }

        /// <summary>
        /// Entry point for a post-process action. The action is either sent to other participants
        /// or applied to this client's volume, never both in this method. A null volume is logged
        /// and ignored on both paths, so nothing is sent for it either.
        /// </summary>
        public void OperatePostProcess(IW_GimmickBase gimmic, UnityEngine.Rendering.PostProcessing.PostProcessVolume postVolume, IW_GimmickSynchronize sync, IW_GimmickAction_PostProcess action)
        {
            if (postVolume == null)
            {
                Debug.LogWarning("OperatePostProcess : postVolume is null");
                return;
            }
            // NeedCast decides between sending and applying locally. On the send path, the local
            // volume is not changed here.
            if (NeedCast(gimmic))
            {
                // The flag is true only for the BroadCast cast type. Every other cast type is sent
                // with false.
                SetSendData(gimmic, postVolume, sync, action, (gimmic.CastType == IW_CastType.BroadCast));
            }
            else
            {
                // Applying locally sends nothing, so this call does not tell other participants
                // about the change.
                SetCallPostProcess(gimmic, postVolume, sync, action);
            }
        }

        // SendPostProcess

        #region AmbientOcclusion

	    void SendAmbientOcclusion(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer
        , bool bEnable, bool bMode, uint valueMode, bool bIntensity, float valueIntensity, bool bThicknessModifier, float valueThicknessModifier, bool bColor, Color valueColor, bool bAmbientOnly, bool valueAmbientOnly)
        {
            // Each override flag takes one byte and each numeric value takes four. The counter is
            // advanced by hand after every write, so the increment must match the size of the
            // write before it.
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            // This helper only writes into buffer and moves the counter. Nothing goes out until
            // SetSendData calls SendSynchronize. Within the block, bEnable is at offset 0.
            byteCounter += 1;

            // The mode flag is at offset 1 and the mode value at 2..5.
            MrsGen.set_bool(buffer, byteCounter, bMode);
            byteCounter += 1;
            // The mode is sent as a raw u32. The receiver has to map it back to the same enum
            // values.
            MrsGen.set_u32(buffer, byteCounter, valueMode);
            byteCounter += 4;

            // The intensity flag is at offset 6 and its f32 value at 7..10.
            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;

            // The thickness modifier flag is at offset 11 and its value at 12..15.
            MrsGen.set_bool(buffer, byteCounter, bThicknessModifier);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueThicknessModifier);
            byteCounter += 4;

            // Only r, g and b are written. The alpha channel of the color does not travel.
            MrsGen.set_bool(buffer, byteCounter, bColor);
            // The color flag is at offset 16, followed by r at 17..20, g at 21..24 and b at
            // 25..28.
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueColor.r);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.g);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.b);
            byteCounter += 4;

            // Both the flag and the boolean value take a full byte each.
            MrsGen.set_bool(buffer, byteCounter, bAmbientOnly);
            byteCounter += 1;
            // The ambient-only value byte is at offset 30, the last byte of the block. The
            // increment after it leaves byteCounter 31 past its starting value.
            MrsGen.set_bool(buffer, byteCounter, valueAmbientOnly);
            byteCounter += 1;
        }
        #endregion

        #region AutoExposure

        /// <summary>
        /// Block layout for auto exposure, 40 bytes: enable (1), filtering flag plus x and y (9),
        /// then six flag-and-4-byte pairs of 5 bytes each for minimum, maximum, exposure
        /// compensation, type (u32), speed up and speed down.
        /// </summary>
        void SendPostProcessAutoExposure(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, 
            bool bEnable, bool bFiltering, Vector2 valueFiltering, bool bMinimum, float valueMinimum, bool bMaximum, float valueMaximum, bool bExposureCompensation, float valueExposureCompensation, bool bType, uint valueType, bool bSpeedUp, float valueSpeedUp, bool bSpeedDown, float valueSpeedDown)
        {
            // Within the auto exposure block, bEnable is at offset 0.
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            // The filtering vector is written as two consecutive f32 values, x then y. Its flag
            // covers both.
            MrsGen.set_bool(buffer, byteCounter, bFiltering);
            // The filtering flag is at offset 1, with x at 2..5 and y at 6..9.
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueFiltering.x);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueFiltering.y);
            byteCounter += 4;

            // The minimum flag is at offset 10 and its value at 11..14.
            MrsGen.set_bool(buffer, byteCounter, bMinimum);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueMinimum);
            byteCounter += 4;

            // The maximum flag is at offset 15 and its value at 16..19.
            MrsGen.set_bool(buffer, byteCounter, bMaximum);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueMaximum);
            byteCounter += 4;

            // The exposure compensation flag is at offset 20 and its value at 21..24.
            MrsGen.set_bool(buffer, byteCounter, bExposureCompensation);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueExposureCompensation);
            byteCounter += 4;

            // The type flag is at offset 25 and the u32 type at 26..29.
            MrsGen.set_bool(buffer, byteCounter, bType);
            byteCounter += 1;
            // The type is written as u32 while its neighbours are f32. Both are 4 bytes, so the
            // offsets are unaffected, but the reader has to decode this field as an unsigned
            // integer.
            MrsGen.set_u32(buffer, byteCounter, valueType);
            byteCounter += 4;

            // The speed-up flag is at offset 30 and its value at 31..34.
            MrsGen.set_bool(buffer, byteCounter, bSpeedUp);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueSpeedUp);
            byteCounter += 4;
            // The speed-down flag is at offset 35 and its value at 36..39. The final increment
            // makes the block 40 bytes.
            MrsGen.set_bool(buffer, byteCounter, bSpeedDown);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueSpeedDown);
            byteCounter += 4;
        }
        #endregion

        #region PostProcessBloom

        /// <summary>
        /// Block layout for bloom, 46 bytes: enable (1), six flag-and-f32 pairs for intensity,
        /// threshold, soft knee, clamp, diffusion and anamorphic ratio (30), color flag plus r, g,
        /// b (13), fast mode flag and value (2).
        /// </summary>
        void SendPostProcessBloom(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer,
            bool bEnable, bool bIntensity, float valueIntensity, bool bThreshold, float valueThreshold, bool bSoftKnee, float valueSoftKnee, bool bClamp, float valueClamp, bool bDiffusion, float valueDiffusion, bool bAnamorphicRatio, float valueAnamorphicRatio, bool bColor, Color valueColor, bool bFastMode, bool valueFastMode)
        {
            // Within the bloom block, bEnable is at offset 0.
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            // The intensity flag is at offset 1 and its value at 2..5.
            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;

            // The threshold flag is at offset 6 and its value at 7..10.
            MrsGen.set_bool(buffer, byteCounter, bThreshold);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueThreshold);
            byteCounter += 4;

            // The soft knee flag is at offset 11 and its value at 12..15.
            MrsGen.set_bool(buffer, byteCounter, bSoftKnee);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueSoftKnee);
            byteCounter += 4;

            // The clamp flag is at offset 16 and its value at 17..20.
            MrsGen.set_bool(buffer, byteCounter, bClamp);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueClamp);
            byteCounter += 4;

            // The diffusion flag is at offset 21 and its value at 22..25.
            MrsGen.set_bool(buffer, byteCounter, bDiffusion);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueDiffusion);
            byteCounter += 4;

            // The anamorphic ratio flag is at offset 26 and its value at 27..30.
            MrsGen.set_bool(buffer, byteCounter, bAnamorphicRatio);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueAnamorphicRatio);
            byteCounter += 4;

            // As with ambient occlusion, the alpha channel is not sent.
            MrsGen.set_bool(buffer, byteCounter, bColor);
            // The color flag is at offset 31, with r at 32..35, g at 36..39 and b at 40..43.
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueColor.r);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.g);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.b);
            byteCounter += 4;

            // The fast mode flag is at offset 44 and its value at 45, which ends the 46-byte
            // block.
            MrsGen.set_bool(buffer, byteCounter, bFastMode);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, valueFastMode);
            byteCounter += 1;
        }

        #endregion

        #region PostProcessChromaticAberration

        /// <summary>
        /// Block layout for chromatic aberration, 8 bytes: enable (1), intensity flag and f32 (5),
        /// fast mode flag and value (2).
        /// </summary>
        void SendPostProcessChromaticAberration(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer,
            bool bEnable, bool bIntensity, float valueIntensity, bool bFastMode, bool valueFastMode)
        {
            // Within the chromatic aberration block, bEnable is at offset 0.
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            // The intensity flag is at offset 1 and its f32 value at 2..5.
            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;

            // The fast mode flag is at offset 6 and its value at 7. After this the counter sits 8
            // past where the block began.
            MrsGen.set_bool(buffer, byteCounter, bFastMode);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, valueFastMode);
            byteCounter += 1;
        }

        #endregion

        #region PostProcessDepthOfField

        /// <summary>
        /// Block layout for depth of field, 21 bytes: enable (1), then four flag-and-value pairs of
        /// 5 bytes for focus distance, aperture, focal length and max blur size.
        /// </summary>
        void SendPostProcessDepthOfField(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer,
            bool bEnable, bool bFocusDistance, float valueFocusDistance, bool bAperture, float valueAperture, bool bFocalLength, float valueFocalLength, bool bMaxBlurSize, uint valueMaxBlurSize)
        {
            // Within the depth-of-field block, bEnable is at offset 0.
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;

            // The focus distance flag is at offset 1 and its value at 2..5.
            MrsGen.set_bool(buffer, byteCounter, bFocusDistance);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueFocusDistance);
            byteCounter += 4;

            // The aperture flag is at offset 6 and its value at 7..10.
            MrsGen.set_bool(buffer, byteCounter, bAperture);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueAperture);
            byteCounter += 4;

            // The focal length flag is at offset 11 and its value at 12..15.
            MrsGen.set_bool(buffer, byteCounter, bFocalLength);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueFocalLength);
            byteCounter += 4;

            // The max blur size flag is at offset 16 and its u32 value at 17..20.
            MrsGen.set_bool(buffer, byteCounter, bMaxBlurSize);
            byteCounter += 1;
            // The max blur size goes out as u32 rather than f32. The reader must match that type
            // to recover the value.
            MrsGen.set_u32(buffer, byteCounter, valueMaxBlurSize);
            // This last increment completes the 21-byte block and leaves the counter where the
            // next selected block, grain, begins.
            byteCounter += 4;
        }

        #endregion
    }
}
