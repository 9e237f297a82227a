/*
 * Two Unity version choices for asset bundle handling: 2019 as 0, 2021 as 1.
 */
namespace Delta.Core.Asset_Bundle
{
    public enum UnityVersionType
    {
        Unity2019 = 0,
        Unity2021 = 1,
    }
}
