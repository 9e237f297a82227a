/*
 * Callback signature that receives a link as a raw string.
 */
namespace ImaginationOverflow.UniversalDeepLinking
{
    public delegate void UniversalLinkCallback(string link);
}
