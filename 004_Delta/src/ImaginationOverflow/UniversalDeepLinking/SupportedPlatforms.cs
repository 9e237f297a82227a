/*
 * Serializable platform list whose values run 0 to 6 in declaration order, so reordering changes
 * stored values.
 */
namespace ImaginationOverflow.UniversalDeepLinking
{
    [System.Serializable]
    public enum SupportedPlatforms
    {
        Android,
        iOS,
        UWP,
        Windows,
        OSX,
        Linux,
        tvOS
    }
}
