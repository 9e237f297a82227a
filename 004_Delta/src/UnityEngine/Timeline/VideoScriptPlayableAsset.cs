using RenderHeads.Media.AVProVideo;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// A clip of the video track: the AVPro player it drives, the video it opens and how long before
    /// the clip's start the video is opened.
    /// </summary>
    [System.Serializable]
    public class VideoScriptPlayableAsset : PlayableAsset
    {
        public ExposedReference<MediaPlayer> mediaPlayer;
        public string videoPath;
        public double preloadTime = 0.3;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<VideoPlayableBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.mediaPlayer = mediaPlayer.Resolve(graph.GetResolver());
            behaviour.videoPath = videoPath;
            behaviour.preloadTime = preloadTime;
            return playable;
        }
    }
}
