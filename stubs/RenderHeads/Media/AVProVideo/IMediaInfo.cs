// Stands in for AVPro Video's IMediaInfo (the calls the code makes).
namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaInfo
    {
        /// <summary>The media's length in seconds; 0 while it is not known.</summary>
        double GetDuration();
    }
}
