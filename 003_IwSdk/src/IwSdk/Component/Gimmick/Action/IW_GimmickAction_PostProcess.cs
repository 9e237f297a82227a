/*
 * Holds one gimmick action's post-processing settings, grouped by effect: ambient occlusion, auto
 * exposure, bloom, chromatic aberration, depth of field, grain, lens distortion, motion blur,
 * screen space reflections and vignette. Each effect has one enable flag, plus an override flag
 * and a value for each of its parameters. OnReset turns every effect on, clears every override and
 * restores each value to its field initializer. The Get and Set methods copy one effect's flags
 * and values out through ref parameters or in from arguments, using the same order in both.
 * Mode-like settings are stored as uint numbers of the nested enums, and postProcessTarget is a
 * PostProcessTargetFlag bit mask that GetPostProcessTarget returns unchanged.
 */
#region Header

using IwSdk.Common.Constant;
using IwSdk.Core.Actor.Gimmick;
using UnityEngine;

#endregion

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Derives from IW_GimmickActionCluster and overrides the action type, the reset and the
    /// receiver check. Every other method only reads or assigns this object's own fields.
    /// </summary>
    public class IW_GimmickAction_PostProcess : IW_GimmickActionCluster
    {
        /// <summary>
        ///     IW_GimmickActionの種類を返します
        /// </summary>
        public override IW_GimmickActionType GetActionType()
        {
            // The result is fixed per class, so every instance reports PostProcess whatever its
            // fields hold.
            return IW_GimmickActionType.PostProcess;
        }

        #region Enumrator Define

        /// <summary>
        ///     変更対象のポストプロセスのフラグ
        /// </summary>
        public enum PostProcessTargetFlag
        {
            /// <summary>
            /// Zero sets no bit, so a mask of None shares no bit with any named effect and (None
            /// &amp; X) is 0 for every X.
            /// </summary>
            None = 0,
            /// <summary>
            /// Each effect owns one power-of-two bit, so effects combine with bitwise OR. For
            /// example, Bloom | Vignette is 4 + 1024 = 1028, and (mask &amp; Bloom) != 0 tests only
            /// the bloom bit.
            /// </summary>
            AmbientOcclusion = 1,
            AutoExposure = 2,
            Bloom = 4,
            ChromaticAberration = 8,
            /// <summary>
            /// The values jump from 8 to 32, so no member has the value 16, and a mask built from
            /// these names alone never sets that bit.
            /// </summary>
            DepthOfField = 32,
            Grain = 64,
            LensDistortion = 128,
            MotionBlur = 256,
            ScreenSpaceReflections = 512,
            Vignette = 1024,
            /// <summary>
            /// In two's complement, -1 has every bit of the int set, so (All &amp; X) equals X for
            /// any flag X, including bits that no member names.
            /// </summary>
            All = -1,
            // The same values under the names the app uses.
            Motionblur = MotionBlur, ScreenSpaceReflectionPreset = ScreenSpaceReflections,
        }

        // AmbientOcclusion

        /// <summary>
        ///     Ambient Occulusionのパラメータ
        /// </summary>
        public enum AmbientOcclusion_Param
        {
            /// <summary>
            /// Each _Param enum starts with None at 0 and Enable at 1, then lists that effect's
            /// parameters in the same order as its fields and as the arguments of its Get and Set
            /// methods. So default(T) of any of these enums is None.
            /// </summary>
            None,
            Enable,

            Mode,

            Intensity,

            ThicknessModifier,

            Color,

            AmbientOnly,
        }

        /// <summary>
        ///     オクルージョンの種類
        /// </summary>
        public enum IW_AmbientOcclusionMode
        {
            /// <summary>
            /// The serialized fields hold these modes as uint, so member order fixes the stored
            /// numbers. ScalableAmbientObscurance is 0 and MultiScaleVolumetricObscurance is 1,
            /// which is the default of ambientOcculusion_Mode_value. Reordering the members would
            /// change what already-stored numbers mean.
            /// </summary>
            ScalableAmbientObscurance,
            MultiScaleVolumetricObscurance,
        }

        /// <summary>
        ///     AutoExposureのパラメータ
        /// </summary>
        public enum AutoExposure_Param
        {
            /// <summary>
            /// Filtering here corresponds to autoExposure_filtering_value, which is a Vector2
            /// rather than a float.
            /// </summary>
            None,
            Enable,

            Filtering,

            Minimum,

            Maximum,

            ExposureCompensation,

            Type,

            SpeedUp,

            SpeedDown,
        }

        /// <summary>
        ///     露出の種類
        /// </summary>
        public enum IW_EyeAdaptation
        {
            /// <summary>
            /// Stored in autoExposure_Type_value as 0 for Progressive and 1 for Fixed.
            /// </summary>
            Progressive,

            Fixed,
        }

        /// <summary>
        ///     Bloomのパラメータ
        /// </summary>
        public enum Bloom_Param
        {
            None,
            Enable,

            Intensity,

            Threshold,

            SoftKnee,

            Clamp,

            Diffusion,

            AnamorphicRatio,

            Color,

            FastMode,
        }

        /// <summary>
        ///     ChromaticAberrationのパラメータ
        /// </summary>
        public enum ChromaticAberration_Param
        {
            None,
            Enable,

            Intensity,

            FastMode,
        }

        /// <summary>
        ///     DepthOfFieldのパラメータ
        /// </summary>
        public enum DepthOfField_Param
        {
            None,
            Enable,

            FocusDistance,

            Aperture,

            FocalLength,

            MaxBlurSize,
        }

        /// <summary>
        ///     カーネルサイズの種類
        /// </summary>
        public enum IW_KernelSize
        {
            /// <summary>
            /// Stored as uint in depthOfField_MaxBlurSize_value. Small is 0, so the default Medium
            /// is stored as 1 and VeryLarge as 3.
            /// </summary>
            Small,
            Medium,
            Large,
            VeryLarge,
        }

        /// <summary>
        ///     Grainのパラメータ
        /// </summary>
        public enum Grain_Param
        {
            None,
            Enable,

            /// <summary>
            /// Colored pairs with a bool value, grain_Colored_value, not a float.
            /// </summary>
            Colored,

            Intensity,

            Size,

            LuminanceContribution,
        }

        /// <summary>
        ///     LensDistortionのパラメータ
        /// </summary>
        public enum LensDistortion_Param
        {
            None,
            Enable,

            Intensity,

            X_Multiplier,

            Y_Multiplier,

            Center_X,

            Center_Y,

            Scale,
        }

        /// <summary>
        ///     Motionblurのパラメータ
        /// </summary>
        public enum Motionblur_Param
        {
            /// <summary>
            /// SampleCount corresponds to motionblur_SampleCount_value, the only int value field in
            /// the class.
            /// </summary>
            None,
            Enable,

            ShutterAngle,

            SampleCount,
        }

        /// <summary>
        ///     ScreenSpaceReflectionsのパラメータ
        /// </summary>
        public enum ScreenSpaceReflections_Param
        {
            None,
            Enable,

            /// <summary>
            /// Preset is the uint-coded IW_ScreenSpaceReflectionPreset held in
            /// screenSpaceReflections_Preset_value.
            /// </summary>
            Preset,

            MaximumMarchDistance,

            DistanceFade,

            /// <summary>
            /// This is the float screenSpaceReflections_Vignette_value of the reflection group. It
            /// is separate from the vignette effect described by Vignette_Param.
            /// </summary>
            Vignette,
        }

        /// <summary>
        ///     アーティスト制作用プリセットリスト
        /// </summary>
        public enum IW_ScreenSpaceReflectionPreset
        {
            /// <summary>
            /// Stored in screenSpaceReflections_Preset_value. Lower is 0, the default Medium is 2,
            /// and Custom, the highest, is 7.
            /// </summary>
            Lower,
            Low,
            Medium,
            High,
            Higher,
            Ultra,
            Overkill,
            Custom,
        }

        /// <summary>
        ///     Vignetteのパラメータ
        /// </summary>
        public enum Vignette_Param
        {
            None,
            Enable,

            Mode,

            Color,

            Center,

            Intensity,

            Smoothness,

            Roundness,

            /// <summary>
            /// Rounded is a bool pair, while Roundness above it is a float.
            /// </summary>
            Rounded,
        }

        /// <summary>
        ///     ビネットの種類
        /// </summary>
        public enum IW_VignetteMode
        {
            /// <summary>
            /// Stored in vignette_Mode_value. Classic, the default, is 0 and Masked is 1.
            /// </summary>
            Classic,
            Masked,
        }

        #endregion

        /// <summary>
        /// No method in this class reads or writes this field, and OnReset leaves it as it was.
        /// </summary>
        [SerializeField] public bool overrideInspector;
        /// <summary>
        /// Bit mask of PostProcessTargetFlag. It starts at None (0), OnReset does not touch it, and
        /// GetPostProcessTarget returns it as stored.
        /// </summary>
        [SerializeField] public PostProcessTargetFlag postProcessTarget;
        /// <summary>
        /// No method in this class reads or writes this field, and OnReset leaves it as it was.
        /// </summary>
        [SerializeField] public float priority;
        /// <summary>
        /// Starts at 1 instead of the float default of 0. No method here changes it, and OnReset
        /// leaves it as it was.
        /// </summary>
        [SerializeField] public float weight = 1;

        /// <summary>
        /// Every _enable field starts false when the object is created, but OnReset sets each one
        /// to true. Among the effect fields, a fresh instance and a reset one differ only in these
        /// ten flags.
        /// </summary>
        [SerializeField] public bool ambientOcculusion_enable;

        /// <summary>
        /// Each parameter is a pair: this _override bool and the _value declared after it. The two
        /// always travel together through the Get and Set methods, and every _override starts
        /// false.
        /// </summary>
        [SerializeField] public bool ambientOcculusion_Mode_override;
        /// <summary>
        /// Holds an IW_AmbientOcclusionMode as its uint number, here 1. Casting 1 back with
        /// (IW_AmbientOcclusionMode) gives MultiScaleVolumetricObscurance.
        /// </summary>
        [SerializeField] public uint ambientOcculusion_Mode_value = (uint) IW_AmbientOcclusionMode.MultiScaleVolumetricObscurance;

        [SerializeField] public bool ambientOcculusion_intensity_override;
        /// <summary>
        /// Each value initializer in this list repeats the number that OnReset assigns. A default
        /// changed in one place must also be changed in the other, or fresh and reset instances
        /// will start from different values.
        /// </summary>
        [SerializeField] public float ambientOcculusion_intensity_value;

        [SerializeField] public bool ambientOcculusion_thicknessModifier_override;
        [SerializeField] public float ambientOcculusion_thicknessModifier_value = 1;

        [SerializeField] public bool ambientOcculusion_Color_override;
        [SerializeField] public Color ambientOcculusion_Color_value = Color.black;

        [SerializeField] public bool ambientOcculusion_AmbientOnly_override;
        [SerializeField] public bool ambientOcculusion_AmbientOnly_value = true;

        [SerializeField] public bool autoExposure_enable;

        [SerializeField] public bool autoExposure_filtering_override;
        /// <summary>
        /// x is 50 and y is 99. OnReset rebuilds the same pair.
        /// </summary>
        [SerializeField] public Vector2 autoExposure_filtering_value = new Vector2(50, 99);

        [SerializeField] public bool autoExposure_Minimum_override;
        /// <summary>
        /// Minimum and maximum both start at 0 and are stored independently, so nothing here keeps
        /// the minimum at or below the maximum.
        /// </summary>
        [SerializeField] public float autoExposure_Minimum_value;

        [SerializeField] public bool autoExposure_Maximum_override;
        [SerializeField] public float autoExposure_Maximum_value;

        [SerializeField] public bool autoExposure_ExposureCompensation_override;
        [SerializeField] public float autoExposure_ExposureCompensation_value = 1f;

        [SerializeField] public bool autoExposure_Type_override;
        /// <summary>
        /// Stores IW_EyeAdaptation.Progressive as 0.
        /// </summary>
        [SerializeField] public uint autoExposure_Type_value = (uint) IW_EyeAdaptation.Progressive;

        [SerializeField] public bool autoExposure_SpeedUp_override;
        [SerializeField] public float autoExposure_SpeedUp_value = 2f;

        [SerializeField] public bool autoExposure_SpeedDown_override;
        [SerializeField] public float autoExposure_SpeedDown_value = 1f;

        [SerializeField] public bool bloom_enable;

        [SerializeField] public bool bloom_intensity_override;
        [SerializeField] public float bloom_intensity_value;

        [SerializeField] public bool bloom_threshold_override;
        [SerializeField] public float bloom_threshold_value = 1;

        [SerializeField] public bool bloom_softKnee_override;
        [SerializeField] public float bloom_softKnee_value = 0.5f;

        [SerializeField] public bool bloom_clamp_override;
        [SerializeField] public float bloom_clamp_value = 65472f;

        [SerializeField] public bool bloom_diffusion_override;
        [SerializeField] public float bloom_diffusion_value = 7;

        [SerializeField] public bool bloom_anamorphicRatio_override;
        [SerializeField] public float bloom_anamorphicRatio_value;

        [SerializeField] public bool bloom_color_override;
        /// <summary>
        /// Color is a struct, so this field holds its own copy of Color.white.
        /// </summary>
        [SerializeField] public Color bloom_color_value = Color.white;

        [SerializeField] public bool bloom_fastMode_override;
        [SerializeField] public bool bloom_fastMode_value;

        [SerializeField] public bool chromaticAberration_enable;

        [SerializeField] public bool chromaticAberration_intensity_override;
        [SerializeField] public float chromaticAberration_intensity_value;

        [SerializeField] public bool chromaticAberration_fastMode_override;
        [SerializeField] public bool chromaticAberration_fastMode_value;

        [SerializeField] public bool depthOfField_enable;

        [SerializeField] public bool depthOfField_FocusDistance_override;
        [SerializeField] public float depthOfField_FocusDistance_value = 10;

        [SerializeField] public bool depthOfField_Aperture_override;
        [SerializeField] public float depthOfField_Aperture_value = 5.6f;

        [SerializeField] public bool depthOfField_FocalLength_override;
        [SerializeField] public float depthOfField_FocalLength_value = 50;

        [SerializeField] public bool depthOfField_MaxBlurSize_override;
        /// <summary>
        /// Stores IW_KernelSize.Medium as 1.
        /// </summary>
        [SerializeField] public uint depthOfField_MaxBlurSize_value = (uint) IW_KernelSize.Medium;

        [SerializeField] public bool grain_enable;

        [SerializeField] public bool grain_Colored_override;
        [SerializeField] public bool grain_Colored_value = true;

        [SerializeField] public bool grain_Intensity_override;
        [SerializeField] public float grain_Intensity_value;

        [SerializeField] public bool grain_Size_override;
        [SerializeField] public float grain_Size_value = 1;

        [SerializeField] public bool grain_LuminanceContribution_override;
        [SerializeField] public float grain_LuminanceContribution_value = 0.8f;

        [SerializeField] public bool lensDistortion_enable;

        [SerializeField] public bool lensDistortion_Intensity_override;
        [SerializeField] public float lensDistortion_Intensity_value;

        [SerializeField] public bool lensDistortion_X_Multiplier_override;
        [SerializeField] public float lensDistortion_X_Multiplier_value = 1;

        [SerializeField] public bool lensDistortion_Y_Multiplier_override;
        [SerializeField] public float lensDistortion_Y_Multiplier_value = 1;

        [SerializeField] public bool lensDistortion_Center_X_override;
        [SerializeField] public float lensDistortion_Center_X_value;

        [SerializeField] public bool lensDistortion_Center_Y_override;
        [SerializeField] public float lensDistortion_Center_Y_value;

        [SerializeField] public bool lensDistortion_Scale_override;
        [SerializeField] public float lensDistortion_Scale_value = 1;

        [SerializeField] public bool motionblur_enable;

        [SerializeField] public bool motionblur_ShutterAngle_override;
        [SerializeField] public float motionblur_ShutterAngle_value = 270;

        [SerializeField] public bool motionblur_SampleCount_override;
        /// <summary>
        /// The only int value in the class. GetMotionBlurParameter and SetMotionBlurParameter pass
        /// it as int, not float.
        /// </summary>
        [SerializeField] public int motionblur_SampleCount_value = 10;

        [SerializeField] public bool screenSpaceReflections_enable;

        [SerializeField] public bool screenSpaceReflections_Preset_override;
        /// <summary>
        /// Stores IW_ScreenSpaceReflectionPreset.Medium as 2.
        /// </summary>
        [SerializeField] public uint screenSpaceReflections_Preset_value = (uint) IW_ScreenSpaceReflectionPreset.Medium;

        [SerializeField] public bool screenSpaceReflections_MaximumMarchDistance_override;
        [SerializeField] public float screenSpaceReflections_MaximumMarchDistance_value = 100;

        [SerializeField] public bool screenSpaceReflections_DistanceFade_override;
        [SerializeField] public float screenSpaceReflections_DistanceFade_value = 0.5f;

        [SerializeField] public bool screenSpaceReflections_Vignette_override;
        [SerializeField] public float screenSpaceReflections_Vignette_value = 0.5f;

        [SerializeField] public bool vignette_enable;

        [SerializeField] public bool vignette_Mode_override;
        /// <summary>
        /// Stores IW_VignetteMode.Classic as 0.
        /// </summary>
        [SerializeField] public uint vignette_Mode_value = (uint) IW_VignetteMode.Classic;

        [SerializeField] public bool vignette_color_override;
        [SerializeField] public Color vignette_color_value = Color.black;

        [SerializeField] public bool vignette_Center_override;
        /// <summary>
        /// x and y both start at 0.5. Because Vector2 is a struct, the value is copied on every get
        /// and set.
        /// </summary>
        [SerializeField] public Vector2 vignette_Center_value = new Vector2(0.5f, 0.5f);

        [SerializeField] public bool vignette_Intensity_override;
        [SerializeField] public float vignette_Intensity_value;

        [SerializeField] public bool vignette_Smoothness_override;
        [SerializeField] public float vignette_Smoothness_value = 0.2f;

        [SerializeField] public bool vignette_Roundness_override;
        [SerializeField] public float vignette_Roundness_value = 1f;

        [SerializeField] public bool vignette_Rounded_override;
        [SerializeField] public bool vignette_Rounded_value;

        /// <summary>
        /// 変更対象のフラグを取得
        /// </summary>
        public PostProcessTargetFlag GetPostProcessTarget() => postProcessTarget;

        /// <summary>
        ///     値を初期値にしてリセット
        /// </summary>
        protected override void OnReset()
        {
            // The base class reset runs first, then every effect field below is rewritten.
            // overrideInspector, postProcessTarget, priority and weight are not touched here.
            base.OnReset();

            // The field initializers leave each _enable false, but reset turns every effect on and
            // clears each of its overrides. After a reset, every effect is enabled and no
            // parameter is overridden.
            ambientOcculusion_enable = true;

            ambientOcculusion_Mode_override = false;
            // Values are restored even though their overrides are cleared. So GetAmbientOcculusion
            // after a reset returns the default numbers, for example 1 for the mode and 1 for the
            // thickness modifier.
            ambientOcculusion_Mode_value = (uint) IW_AmbientOcclusionMode.MultiScaleVolumetricObscurance;

            ambientOcculusion_intensity_override = false;
            ambientOcculusion_intensity_value = 0f;

            ambientOcculusion_thicknessModifier_override = false;
            ambientOcculusion_thicknessModifier_value = 1f;

            ambientOcculusion_Color_override = false;
            ambientOcculusion_Color_value = Color.black;

            ambientOcculusion_AmbientOnly_override = false;
            ambientOcculusion_AmbientOnly_value = true;

            autoExposure_enable = true;

            autoExposure_filtering_override = false;
            // A new Vector2 (50, 99) is assigned. Vector2 is a struct, so no instance is shared
            // with the field initializer.
            autoExposure_filtering_value = new Vector2(50, 99);

            autoExposure_Minimum_override = false;
            autoExposure_Minimum_value = 0f;

            autoExposure_Maximum_override = false;
            autoExposure_Maximum_value = 0f;

            autoExposure_ExposureCompensation_override = false;
            autoExposure_ExposureCompensation_value = 1f;

            autoExposure_Type_override = false;
            autoExposure_Type_value = (uint) IW_EyeAdaptation.Progressive;

            autoExposure_SpeedUp_override = false;
            autoExposure_SpeedUp_value = 2f;

            autoExposure_SpeedDown_override = false;
            autoExposure_SpeedDown_value = 1f;

            bloom_enable = true;

            bloom_intensity_override = false;
            bloom_intensity_value = 0f;

            bloom_threshold_override = false;
            bloom_threshold_value = 1f;

            bloom_softKnee_override = false;
            bloom_softKnee_value = 0.5f;

            bloom_clamp_override = false;
            bloom_clamp_value = 65472f;

            bloom_diffusion_override = false;
            bloom_diffusion_value = 7f;

            bloom_anamorphicRatio_override = false;
            bloom_anamorphicRatio_value = 0f;

            bloom_color_override = false;
            bloom_color_value = Color.white;

            bloom_fastMode_override = false;
            bloom_fastMode_value = false;

            chromaticAberration_enable = true;

            chromaticAberration_intensity_override = false;
            chromaticAberration_intensity_value = 0f;

            chromaticAberration_fastMode_override = false;
            chromaticAberration_fastMode_value = false;

            depthOfField_enable = true;

            depthOfField_FocusDistance_override = false;
            depthOfField_FocusDistance_value = 10f;

            depthOfField_Aperture_override = false;
            depthOfField_Aperture_value = 5.6f;

            depthOfField_FocalLength_override = false;
            depthOfField_FocalLength_value = 50f;

            depthOfField_MaxBlurSize_override = false;
            // (uint) IW_KernelSize.Medium is 1.
            depthOfField_MaxBlurSize_value = (uint) IW_KernelSize.Medium;

            grain_enable = true;

            grain_Colored_override = false;
            grain_Colored_value = true;

            grain_Intensity_override = false;
            grain_Intensity_value = 0f;

            grain_Size_override = false;
            grain_Size_value = 1f;

            grain_LuminanceContribution_override = false;
            grain_LuminanceContribution_value = 0.8f;

            lensDistortion_enable = true;

            lensDistortion_Intensity_override = false;
            lensDistortion_Intensity_value = 0f;

            lensDistortion_X_Multiplier_override = false;
            lensDistortion_X_Multiplier_value = 1f;

            lensDistortion_Y_Multiplier_override = false;
            lensDistortion_Y_Multiplier_value = 1f;

            lensDistortion_Center_X_override = false;
            lensDistortion_Center_X_value = 0f;

            lensDistortion_Center_Y_override = false;
            lensDistortion_Center_Y_value = 0f;

            lensDistortion_Scale_override = false;
            lensDistortion_Scale_value = 1f;

            motionblur_enable = true;

            motionblur_ShutterAngle_override = false;
            motionblur_ShutterAngle_value = 270f;

            motionblur_SampleCount_override = false;
            // Integer 10, matching the int type of this field.
            motionblur_SampleCount_value = 10;

            screenSpaceReflections_enable = true;

            screenSpaceReflections_Preset_override = false;
            // (uint) IW_ScreenSpaceReflectionPreset.Medium is 2.
            screenSpaceReflections_Preset_value = (uint) IW_ScreenSpaceReflectionPreset.Medium;

            screenSpaceReflections_MaximumMarchDistance_override = false;
            screenSpaceReflections_MaximumMarchDistance_value = 100f;

            screenSpaceReflections_DistanceFade_override = false;
            screenSpaceReflections_DistanceFade_value = 0.5f;

            screenSpaceReflections_Vignette_override = false;
            screenSpaceReflections_Vignette_value = 0.5f;

            vignette_enable = true;

            vignette_Mode_override = false;
            // Classic casts to 0.
            vignette_Mode_value = (uint) IW_VignetteMode.Classic;

            vignette_color_override = false;
            vignette_color_value = Color.black;

            vignette_Center_override = false;
            vignette_Center_value = new Vector2(0.5f, 0.5f);

            vignette_Intensity_override = false;
            vignette_Intensity_value = 0f;

            vignette_Smoothness_override = false;
            vignette_Smoothness_value = 0.2f;

            vignette_Roundness_override = false;
            vignette_Roundness_value = 1f;

            vignette_Rounded_override = false;
            // Last of the ten effect groups. Reset writes the groups in the same order as the
            // field declarations and the Get/Set methods.
            vignette_Rounded_value = false;
        }

        /// <summary>
        ///     Receiverが正しいかをチェックする。trigger,gimmicが不要なアクションの場合は除く。
        /// </summary>
        public override bool CorrectReceiver(IW_GimmickBase gimmic, IW_GimmickTriggerCluster trigger)
        {
            // Returns false for every call without reading gimmic or trigger, so passing null for
            // either still gives false rather than an exception.
            return false;
        }

		#region パラメータ処理

		/// <summary>
		/// AmbientOcculusionパラメータを取得
		/// </summary>
		public void GetAmbientOcculusion(
			ref bool bEnable,
			ref bool bMode,
			ref uint valueMode,
			ref bool bIntensity,
            ref float valueIntensity,
            ref bool bThicknessModifier,
			ref float valueThicknessModifier,
			ref bool bColor,
			ref Color valueColor,
			ref bool bAmbientOnly,
			ref bool valueAmbientOnly
		)
		{
            // Copies the enable flag, then each override flag with its value, into the caller's
            // variables. The incoming contents of those variables are never read, only
            // overwritten. Because the parameters are ref rather than out, C# still requires the
            // caller to assign each variable before the call.
            bEnable = this.ambientOcculusion_enable;

            bMode = this.ambientOcculusion_Mode_override;
            // The mode comes out as the raw uint; for example, 0 casts to
            // ScalableAmbientObscurance and 1 to MultiScaleVolumetricObscurance.
            valueMode = this.ambientOcculusion_Mode_value;

            bIntensity = this.ambientOcculusion_intensity_override;
            valueIntensity = this.ambientOcculusion_intensity_value;

            bThicknessModifier = this.ambientOcculusion_thicknessModifier_override;
            valueThicknessModifier = this.ambientOcculusion_thicknessModifier_value;

            bColor = this.ambientOcculusion_Color_override;
            // Color is a struct, so the caller gets a copy, and changing valueColor afterwards
            // does not change this field.
            valueColor = this.ambientOcculusion_Color_value;

            bAmbientOnly = this.ambientOcculusion_AmbientOnly_override;
            valueAmbientOnly = this.ambientOcculusion_AmbientOnly_value;
		}

		/// <summary>
		/// AmbientOcculusionパラメータを設定
		/// </summary>
		public void SetAmbientOcculusion(
			bool bEnable,
			bool bMode,
			uint valueMode,
			bool bIntensity,
			float valueIntensity,
			bool bThicknessModifier,
			float valueThicknessModifier,
			bool bColor,
			Color valueColor,
			bool bAmbientOnly,
			bool valueAmbientOnly)
		{
			// Overwrites every ambient occlusion field at once, with no range or enum check. To
			// change one parameter, first read the others with GetAmbientOcculusion and pass them
			// back unchanged; the argument order is the same.
			this.ambientOcculusion_enable = bEnable;

			this.ambientOcculusion_Mode_override = bMode;
			// Any uint is stored as given, so a number above 1 is kept even though
			// IW_AmbientOcclusionMode names only 0 and 1.
			this.ambientOcculusion_Mode_value = valueMode;

			this.ambientOcculusion_intensity_override = bIntensity;
			this.ambientOcculusion_intensity_value = valueIntensity;

			this.ambientOcculusion_thicknessModifier_override = bThicknessModifier;
			this.ambientOcculusion_thicknessModifier_value = valueThicknessModifier;

			this.ambientOcculusion_Color_override = bColor;
			this.ambientOcculusion_Color_value = valueColor;

			this.ambientOcculusion_AmbientOnly_override = bAmbientOnly;
			this.ambientOcculusion_AmbientOnly_value = valueAmbientOnly;
		}

		/// <summary>
		/// AutoExposureパラメータを取得
		/// </summary>
		public void GetAutoExposure(
			ref bool bEnable,
			ref bool bFiltering,
			ref Vector2 valueFiltering,
			ref bool bMinimum,
			ref float valueMinimum,
			ref bool bMaximum,
			ref float valueMaximum,
			ref bool bExposureCompensation,
			ref float valueExposureCompensation,
			ref bool bType,
			ref uint valueType,
			ref bool bSpeedUp,
			ref float valueSpeedUp,
			ref bool bSpeedDown,
			ref float valueSpeedDown)
		{
			// Same pattern as GetAmbientOcculusion: the enable flag comes first, then each
			// override flag next to its value, in declaration order. The ref variables are only
			// written.
			bEnable = this.autoExposure_enable;

			bFiltering = this.autoExposure_filtering_override;
			// Vector2 is a struct, so valueFiltering receives a copy of (x, y), which is (50, 99)
			// after a reset.
			valueFiltering = this.autoExposure_filtering_value;

			bMinimum = this.autoExposure_Minimum_override;
			valueMinimum = this.autoExposure_Minimum_value;

			bMaximum = this.autoExposure_Maximum_override;
			valueMaximum = this.autoExposure_Maximum_value;

			bExposureCompensation = this.autoExposure_ExposureCompensation_override;
			valueExposureCompensation = this.autoExposure_ExposureCompensation_value;

			bType = this.autoExposure_Type_override;
			valueType = this.autoExposure_Type_value;

			bSpeedUp = this.autoExposure_SpeedUp_override;
			valueSpeedUp = this.autoExposure_SpeedUp_value;

			bSpeedDown = this.autoExposure_SpeedDown_override;
			valueSpeedDown = this.autoExposure_SpeedDown_value;
		}

		/// <summary>
		/// AutoExposureパラメータを設定
		/// </summary>
		public void SetAutoExposureParameter(
			bool bEnable,
			bool bFiltering,
			Vector2 valueFiltering,
			bool bMinimum,
			float valueMinimum,
			bool bMaximum,
			float valueMaximum,
			bool bExposureCompensation,
			float valueExposureCompensation,
			bool bType,
			uint valueType,
			bool bSpeedUp,
			float valueSpeedUp,
			bool bSpeedDown,
			float valueSpeedDown)
		{
			// Pairs with GetAutoExposure despite the different name suffix. The argument order
			// matches, so the values read by GetAutoExposure can be passed straight back.
			this.autoExposure_enable = bEnable;

			this.autoExposure_filtering_override = bFiltering;
			this.autoExposure_filtering_value = valueFiltering;

			this.autoExposure_Minimum_override = bMinimum;
			// Minimum and maximum are stored independently. A call with valueMinimum 5 and
			// valueMaximum 2 keeps both numbers as passed.
			this.autoExposure_Minimum_value = valueMinimum;

			this.autoExposure_Maximum_override = bMaximum;
			this.autoExposure_Maximum_value = valueMaximum;

			this.autoExposure_ExposureCompensation_override = bExposureCompensation;
			this.autoExposure_ExposureCompensation_value = valueExposureCompensation;

			this.autoExposure_Type_override = bType;
			// valueType is kept as a raw uint, which reads back as Progressive for 0 and Fixed for
			// 1.
			this.autoExposure_Type_value = valueType;

			this.autoExposure_SpeedUp_override = bSpeedUp;
			this.autoExposure_SpeedUp_value = valueSpeedUp;

			this.autoExposure_SpeedDown_override = bSpeedDown;
			this.autoExposure_SpeedDown_value = valueSpeedDown;
		}

		/// <summary>
		/// Bloomパラメータを取得
		/// </summary>
		public void GetBloomParameter(
			ref bool bEnable,
			ref bool bIntensity, 
			ref float valueIntensity,
			ref bool bThreshold,
			ref float valueThreshold,
			ref bool bSoftKnee,
			ref float valueSoftKnee,
			ref bool bClamp,
			ref float valueClamp,
			ref bool bDiffusion,
			ref float valueDiffusion,
			ref bool bAnamorphicRatio,
			ref float valueAnamorphicRatio,
			ref bool bColor,
			ref Color valueColor,
			ref bool bFastMode,
			ref bool valueFastMode)
		{
			// Reads the enable flag, then all eight bloom pairs. With reset values the caller gets
			// enable true, every override false, threshold 1, soft knee 0.5, diffusion 7 and color
			// white.
			bEnable = this.bloom_enable;

			bIntensity = this.bloom_intensity_override;
			valueIntensity = this.bloom_intensity_value;

			bThreshold = this.bloom_threshold_override;
			valueThreshold = this.bloom_threshold_value;

			bSoftKnee = this.bloom_softKnee_override;
			valueSoftKnee = this.bloom_softKnee_value;

			bClamp = this.bloom_clamp_override;
			valueClamp = this.bloom_clamp_value;

			bDiffusion = this.bloom_diffusion_override;
			valueDiffusion = this.bloom_diffusion_value;

			bAnamorphicRatio = this.bloom_anamorphicRatio_override;
			valueAnamorphicRatio = this.bloom_anamorphicRatio_value;

			bColor = this.bloom_color_override;
			// valueColor receives a copy of the struct.
			valueColor = this.bloom_color_value;

			bFastMode = this.bloom_fastMode_override;
			valueFastMode = this.bloom_fastMode_value;
		}

		/// <summary>
		/// Bloomパラメータを設定
		/// </summary>
		public void SetBloomParameter(
			bool bEnable,
			bool bIntensity,
			float valueIntensity,
			bool bThreshold,
			float valueThreshold,
			bool bSoftKnee,
			float valueSoftKnee,
			bool bClamp,
			float valueClamp,
			bool bDiffusion,
			float valueDiffusion,
			bool bAnamorphicRatio,
			float valueAnamorphicRatio,
			bool bColor,
			Color valueColor,
			bool bFastMode,
			bool valueFastMode)
		{
			// Every bloom field is replaced, including the clamp. A caller that only means to
			// change intensity must still pass the current clamp value, 65472 by default, or that
			// value is overwritten.
			this.bloom_enable = bEnable;

			this.bloom_intensity_override = bIntensity;
			this.bloom_intensity_value = valueIntensity;

			this.bloom_threshold_override = bThreshold;
			this.bloom_threshold_value = valueThreshold;

			this.bloom_softKnee_override = bSoftKnee;
			this.bloom_softKnee_value = valueSoftKnee;

			this.bloom_clamp_override = bClamp;
			this.bloom_clamp_value = valueClamp;

			this.bloom_diffusion_override = bDiffusion;
			this.bloom_diffusion_value = valueDiffusion;

			this.bloom_anamorphicRatio_override = bAnamorphicRatio;
			this.bloom_anamorphicRatio_value = valueAnamorphicRatio;

			this.bloom_color_override = bColor;
			this.bloom_color_value = valueColor;

			this.bloom_fastMode_override = bFastMode;
			this.bloom_fastMode_value = valueFastMode;
		}

		/// <summary>
		/// ChromaticAberrationパラメータを取得
		/// </summary>
		public void GetChromaticAberrationParameter(
			ref bool bEnable,
			ref bool bIntensity,
			ref float valueIntensity,
			ref bool bFastMode,
			ref bool valueFastMode)
		{
			// The smallest group: after its enable flag, chromatic aberration has two pairs,
			// intensity as a float and fast mode as a bool.
			bEnable = this.chromaticAberration_enable;

			bIntensity = this.chromaticAberration_intensity_override;
			valueIntensity = this.chromaticAberration_intensity_value;

			bFastMode = this.chromaticAberration_fastMode_override;
			valueFastMode = this.chromaticAberration_fastMode_value;
		}

		/// <summary>
		/// ChromaticAberrationパラメータを設定
		/// </summary>
		public void SetChromaticAberrationParameter(
			bool bEnable,
			bool bIntensity,
			float valueIntensity,
			bool bFastMode,
			bool valueFastMode)
		{
			// Writes the enable flag and both pairs; nothing else in the object changes.
			this.chromaticAberration_enable = bEnable;

			this.chromaticAberration_intensity_override = bIntensity;
			this.chromaticAberration_intensity_value = valueIntensity;

			this.chromaticAberration_fastMode_override = bFastMode;
			this.chromaticAberration_fastMode_value = valueFastMode;
		}

		/// <summary>
		/// DepthOfFieldパラメータを取得
		/// </summary>
		public void GetDepthOfFieldParameter(
			ref bool bEnable,
			ref bool bFocusDistance, 
			ref float valueFocusDistance,
			ref bool bAperture,
			ref float valueAperture,
			ref bool bFocalLength,
			ref float valueFocalLength,
			ref bool bMaxBlurSize,
			ref uint valueMaxBlurSize)
		{
			// With reset data these are focus distance 10, aperture 5.6, focal length 50 and max
			// blur size 1, the uint for IW_KernelSize.Medium.
			bEnable = this.depthOfField_enable;

			bFocusDistance = this.depthOfField_FocusDistance_override;
			valueFocusDistance = this.depthOfField_FocusDistance_value;

            bAperture = this.depthOfField_Aperture_override;
            valueAperture = this.depthOfField_Aperture_value;

            bFocalLength = this.depthOfField_FocalLength_override;
            valueFocalLength = this.depthOfField_FocalLength_value;

            bMaxBlurSize = this.depthOfField_MaxBlurSize_override;
            valueMaxBlurSize = this.depthOfField_MaxBlurSize_value;
		}

		/// <summary>
		/// DepthOfFieldパラメータを設定
		/// </summary>
		public void SetDepthOfFieldParameter(
			bool bEnable,
			bool bFocusDistance,
			float valueFocusDistance,
			bool bAperture,
			float valueAperture,
			bool bFocalLength,
			float valueFocalLength,
			bool bMaxBlurSize,
			uint valueMaxBlurSize)
		{
			// Stores valueMaxBlurSize as given. Values above 3 have no named IW_KernelSize member.
			this.depthOfField_enable = bEnable;

			this.depthOfField_FocusDistance_override = bFocusDistance;
			this.depthOfField_FocusDistance_value = valueFocusDistance;

			this.depthOfField_Aperture_override = bAperture;
			this.depthOfField_Aperture_value = valueAperture;

			this.depthOfField_FocalLength_override = bFocalLength;
			this.depthOfField_FocalLength_value = valueFocalLength;

			this.depthOfField_MaxBlurSize_override = bMaxBlurSize;
			this.depthOfField_MaxBlurSize_value = valueMaxBlurSize;
		}

		/// <summary>
		/// Grainパラメータを取得
		/// </summary>
		public void GetGrainParameter(
			ref bool bEnable,
			ref bool bColored, 
			ref bool valueColored, 
			ref bool bIntensity, 
			ref float valueIntensity,
			ref bool bSize,
			ref float valueSize,
			ref bool bLuminanceContribution,
			ref float valueLuminanceContribution)
		{
			// Colored carries a bool value beside its override flag, while the other grain
			// parameters carry floats.
			bEnable = this.grain_enable;
			bColored = this.grain_Colored_override;
			valueColored = this.grain_Colored_value;
			bIntensity = this.grain_Intensity_override;
			valueIntensity = this.grain_Intensity_value;
			bSize = this.grain_Size_override;
			valueSize = this.grain_Size_value;
			bLuminanceContribution = this.grain_LuminanceContribution_override;
			valueLuminanceContribution = this.grain_LuminanceContribution_value;
		}

		/// <summary>
		/// Grainパラメータを設定
		/// </summary>
		public void SetGrainParameter(
			bool bEnable, 
			bool bColored, 
			bool valueColored, 
			bool bIntensity, 
			float valueIntensity, 
			bool bSize, 
			float valueSize, 
			bool bLuminanceContribution, 
			float valueLuminanceContribution)
		{
			// Overwrites the enable flag and all four grain pairs in argument order.
			this.grain_enable = bEnable;
			this.grain_Colored_override = bColored;
			this.grain_Colored_value = valueColored;
			this.grain_Intensity_override = bIntensity;
			this.grain_Intensity_value = valueIntensity;
			this.grain_Size_override = bSize;
			this.grain_Size_value = valueSize;
			this.grain_LuminanceContribution_override = bLuminanceContribution;
			this.grain_LuminanceContribution_value = valueLuminanceContribution;
		}

		/// <summary>
		/// LensDistortionパラメータを取得
		/// </summary>
		public void GetLensDistortionParameter(
			ref bool bEnable,
			ref bool bIntensity,
			ref float valueIntensity,
			ref bool bX_Multiplier,
			ref float valueX_Multiplier,
			ref bool bY_Multiplier,
			ref float valueY_Multiplier,
			ref bool bCenter_X,
			ref float valueCenter_X,
			ref bool bCenter_Y,
			ref float valueCenter_Y,
			ref bool bScale,
			ref float valueScale)
		{
			// Six pairs follow the enable flag. After a reset, the X and Y multipliers and the
			// scale are 1, and the intensity and both centre coordinates are 0.
			bEnable = this.lensDistortion_enable;

			bIntensity = this.lensDistortion_Intensity_override;
			valueIntensity = this.lensDistortion_Intensity_value;

			bX_Multiplier = this.lensDistortion_X_Multiplier_override;
			valueX_Multiplier = this.lensDistortion_X_Multiplier_value;

			bY_Multiplier = this.lensDistortion_Y_Multiplier_override;
			valueY_Multiplier = this.lensDistortion_Y_Multiplier_value;

			bCenter_X = this.lensDistortion_Center_X_override;
			valueCenter_X = this.lensDistortion_Center_X_value;

			bCenter_Y = this.lensDistortion_Center_Y_override;
			valueCenter_Y = this.lensDistortion_Center_Y_value;

			bScale = this.lensDistortion_Scale_override;
			valueScale = this.lensDistortion_Scale_value;
		}

		/// <summary>
		/// LensDistortionパラメータを設定
		/// </summary>
		public void SetLensDistortionParameter(
			bool bEnable,
			bool bIntensity,
			float valueIntensity,
			bool bX_Multiplier,
			float valueX_Multiplier,
			bool bY_Multiplier,
			float valueY_Multiplier,
			bool bCenter_X,
			float valueCenter_X,
			bool bCenter_Y,
			float valueCenter_Y,
			bool bScale,
			float valueScale)
		{
			// Each of the six pairs is replaced together, so the centre X and Y values become
			// whatever the caller passes, even when their override flags are false.
			this.lensDistortion_enable = bEnable;

			this.lensDistortion_Intensity_override = bIntensity;
			this.lensDistortion_Intensity_value = valueIntensity;

			this.lensDistortion_X_Multiplier_override = bX_Multiplier;
			this.lensDistortion_X_Multiplier_value = valueX_Multiplier;

			this.lensDistortion_Y_Multiplier_override = bY_Multiplier;
			this.lensDistortion_Y_Multiplier_value = valueY_Multiplier;

			this.lensDistortion_Center_X_override = bCenter_X;
			this.lensDistortion_Center_X_value = valueCenter_X;

			this.lensDistortion_Center_Y_override = bCenter_Y;
			this.lensDistortion_Center_Y_value = valueCenter_Y;

			this.lensDistortion_Scale_override = bScale;
			this.lensDistortion_Scale_value = valueScale;
		}

		/// <summary>
		/// MotionBlurパラメータを取得
		/// </summary>
		public void GetMotionBlurParameter(
			ref bool bEnable,
			ref bool bShutterAngle,
			ref float valueShutterAngle,
			ref bool bSampleCount,
			ref int valueSampleCount)
		{
			// valueSampleCount is an int ref, so the caller's variable must be an int, not a
			// float.
			bEnable = this.motionblur_enable;

			bShutterAngle = this.motionblur_ShutterAngle_override;
			valueShutterAngle = this.motionblur_ShutterAngle_value;

			bSampleCount = this.motionblur_SampleCount_override;
			valueSampleCount = this.motionblur_SampleCount_value;
		}

		/// <summary>
		/// MotionBlurパラメータを設定
		/// </summary>
		public void SetMotionBlurParameter(
			bool bEnable,
			bool bShutterAngle,
			float valueShutterAngle,
			bool bSampleCount,
			int valueSampleCount)
		{
			// Replaces the enable flag, the shutter angle pair and the sample count pair. With
			// reset defaults the values are true, 270 and 10.
			this.motionblur_enable = bEnable;
			this.motionblur_ShutterAngle_override = bShutterAngle;
			this.motionblur_ShutterAngle_value = valueShutterAngle;
			this.motionblur_SampleCount_override = bSampleCount;
			this.motionblur_SampleCount_value = valueSampleCount;
		}

		/// <summary>
		/// ScreenSpaceReflectionsのプリセットパラメータを取得
		/// </summary>
		public void GetScreenSpaceReflectionPresetParameter(
			ref bool bEnable,
			ref bool bPreset,
			ref uint valuePreset,
			ref bool bMaximumMarchDistance,
			ref float valueMaximumMarchDistance,
			ref bool bDistanceFade,
			ref float valueDistanceFade,
			ref bool bVignette,
			ref float valueVignette)
		{
			// Although Preset is in its name, this reads the whole screen space reflections group:
			// the preset plus march distance, distance fade and the reflection vignette value.
			bEnable = this.screenSpaceReflections_enable;

			bPreset = this.screenSpaceReflections_Preset_override;
			// The preset comes out as its uint number, for example 2 for Medium.
			valuePreset = this.screenSpaceReflections_Preset_value;

			bMaximumMarchDistance = this.screenSpaceReflections_MaximumMarchDistance_override;
			valueMaximumMarchDistance = this.screenSpaceReflections_MaximumMarchDistance_value;

			bDistanceFade = this.screenSpaceReflections_DistanceFade_override;
			valueDistanceFade = this.screenSpaceReflections_DistanceFade_value;

			bVignette = this.screenSpaceReflections_Vignette_override;
			valueVignette = this.screenSpaceReflections_Vignette_value;
		}

		/// <summary>
		/// ScreenSpaceReflectionsのプリセットパラメータを設定
		/// </summary>
		public void SetScreenSpaceReflectionPresetParameter(
			bool bEnable,
			bool bPreset,
			uint valuePreset,
			bool bMaximumMarchDistance,
			float valueMaximumMarchDistance,
			bool bDistanceFade,
			float valueDistanceFade,
			bool bVignette,
			float valueVignette)
		{
			// Writes all four pairs. valuePreset is stored as given, and
			// IW_ScreenSpaceReflectionPreset names only 0 through 7.
			this.screenSpaceReflections_enable = bEnable;

			this.screenSpaceReflections_Preset_override = bPreset;
			this.screenSpaceReflections_Preset_value = valuePreset;

			this.screenSpaceReflections_MaximumMarchDistance_override = bMaximumMarchDistance;
			this.screenSpaceReflections_MaximumMarchDistance_value = valueMaximumMarchDistance;

			this.screenSpaceReflections_DistanceFade_override = bDistanceFade;
			this.screenSpaceReflections_DistanceFade_value = valueDistanceFade;

			this.screenSpaceReflections_Vignette_override = bVignette;
			this.screenSpaceReflections_Vignette_value = valueVignette;
		}

		/// <summary>
		///  Vignetteパラメータを取得
		/// </summary>
		public void GetVignetteParameter(
			ref bool bEnable,
			ref bool bMode, 
			ref uint valueMode, 
			ref bool bColor, 
			ref Color valueColor, 
			ref bool bCenter, 
			ref Vector2 valueCenter, 
			ref bool bIntensity, 
			ref float valueIntensity,
			ref bool bSmoothness, 
			ref float valueSmoothness,
			ref bool bRoundness, 
			ref float valueRoundness,
			ref bool bRounded,
			ref bool valueRounded)
		{
			// Seven pairs follow the enable flag, mixing uint, Color, Vector2, float and bool
			// values. Color and Vector2 reach the caller as copies.
			bEnable = this.vignette_enable;
			bMode = this.vignette_Mode_override;
			valueMode = this.vignette_Mode_value;
			bColor = this.vignette_color_override;
			valueColor = this.vignette_color_value;
			bCenter = this.vignette_Center_override;
			valueCenter = this.vignette_Center_value;
			bIntensity = this.vignette_Intensity_override;
			valueIntensity = this.vignette_Intensity_value;
			bSmoothness = this.vignette_Smoothness_override;
			valueSmoothness = this.vignette_Smoothness_value;
			bRoundness = this.vignette_Roundness_override;
			valueRoundness = this.vignette_Roundness_value;
			bRounded = this.vignette_Rounded_override;
			valueRounded = this.vignette_Rounded_value;
		}

		/// <summary>
		/// Vignetteパラメータを設定
		/// </summary>
		public void SetVignetteParameter(
			bool bEnable,
			bool bMode, 
			uint valueMode, 
			bool bColor, 
			Color valueColor, 
			bool bCenter, 
			Vector2 valueCenter, 
			bool bIntensity, 
			float valueIntensity,
			bool bSmoothness, 
			float valueSmoothness,
			bool bRoundness, 
			float valueRoundness,
			bool bRounded,
			bool valueRounded)
		{
			// Replaces every vignette field. valueCenter and valueColor are copied in, so later
			// changes to the caller's structs do not reach this object.
			this.vignette_enable = bEnable;
			this.vignette_Mode_override = bMode;
			this.vignette_Mode_value = valueMode;
			this.vignette_color_override = bColor;
			this.vignette_color_value = valueColor;
			this.vignette_Center_override = bCenter;
			this.vignette_Center_value = valueCenter;
			this.vignette_Intensity_override = bIntensity;
			this.vignette_Intensity_value = valueIntensity;
			this.vignette_Smoothness_override = bSmoothness;
			this.vignette_Smoothness_value = valueSmoothness;
			this.vignette_Roundness_override = bRoundness;
			this.vignette_Roundness_value = valueRoundness;
			this.vignette_Rounded_override = bRounded;
			this.vignette_Rounded_value = valueRounded;
		}

		#endregion
	}
}
