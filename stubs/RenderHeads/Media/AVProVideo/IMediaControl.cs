// Stands in for AVPro Video's IMediaControl (the calls the code makes).
namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaControl
    {
        bool IsPlaying();
        bool IsPaused();
        void Pause();
        void Stop();
        void Rewind();
        void Seek(double time);
        double GetCurrentTime();
    }
}
