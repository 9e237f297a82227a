using RenderHeads.Media.AVProVideo;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// Drives one AVPro player for a clip: the scheduler opens the video within the preload time and
    /// stops it outside the clip; while the clip plays the video plays at the clip's local time.
    /// </summary>
    public class VideoPlayableBehaviour : PlayableBehaviour
    {
        public MediaPlayer mediaPlayer;
        public string videoPath;
        public double preloadTime;

        private bool prepared;

        public void PrepareVideo()
        {
            if (mediaPlayer == null || prepared)
                return;
            prepared = mediaPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, videoPath, false);
        }

        public void StopVideo()
        {
            if (mediaPlayer == null || !prepared)
                return;
            mediaPlayer.Stop();
            prepared = false;
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            PrepareVideo();
            if (mediaPlayer == null || mediaPlayer.IsPlaying())
                return;
            mediaPlayer.Seek(playable.GetTime());
            mediaPlayer.Play();
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (mediaPlayer != null)
                mediaPlayer.Pause();
        }
    }
}
