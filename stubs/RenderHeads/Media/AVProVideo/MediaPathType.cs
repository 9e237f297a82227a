// Stands in for AVPro Video's MediaPathType.
namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType
    {
        AbsolutePathOrURL
    }
}
