/*
 * Target platforms for asset bundles, Windows through Linux, numbered 0 to 4.
 */
namespace Delta.Core.Asset_Bundle
{
    public enum AssetBundlePlatformType
    {
        Windows = 0,
        Android = 1,
        MacOSX = 2,
        iOS = 3,
        Linux = 4,
    }
}
