// Stands in for Post Processing Stack v2's parameter overrides of each value type (one file: each is a one-line subclass).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }

    public sealed class IntParameter : ParameterOverride<int>
    {
    }

    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }

    public sealed class ColorParameter : ParameterOverride<Color>
    {
    }

    public sealed class Vector2Parameter : ParameterOverride<Vector2>
    {
    }

    public sealed class AmbientOcclusionModeParameter : ParameterOverride<AmbientOcclusionMode>
    {
    }

    public sealed class EyeAdaptationParameter : ParameterOverride<EyeAdaptation>
    {
    }

    public sealed class KernelSizeParameter : ParameterOverride<KernelSize>
    {
    }

    public sealed class ScreenSpaceReflectionPresetParameter : ParameterOverride<ScreenSpaceReflectionPreset>
    {
    }

    public sealed class VignetteModeParameter : ParameterOverride<VignetteMode>
    {
    }
}
