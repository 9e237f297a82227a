/*
 * Stops or prepares each video clip on a Timeline track according to the director's current time.
 * VideoScriptPlayableTrack builds a mixer playable with one input per clip. It hands that mixer
 * the PlayableDirector from the bound GameObject and the track's clips. Each frame, ProcessFrame
 * walks the clips in order alongside those inputs and decides from each clip's start, duration and
 * preload time what its VideoPlayableBehaviour should do.
 */
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// A Playable Behaviour that controls video clips AVPro.
    /// </summary>
    public sealed class VideoSchedulerPlayableBehaviour : PlayableBehaviour
    {
        IEnumerable<TimelineClip> m_Clips;
        PlayableDirector m_Director;
        
        internal PlayableDirector director { get => m_Director; set => m_Director = value; }
        internal IEnumerable<TimelineClip> clips { get => m_Clips; set => m_Clips = value; }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (m_Clips == null)
                return;

            int i = 0;
            foreach (var clip in m_Clips)
            {
                // Input i is taken to belong to the i-th clip, so clip order and input order must
                // match.
                var inputPlayable = (ScriptPlayable<VideoPlayableBehaviour>)playable.GetInput(i);

                VideoPlayableBehaviour inputBehaviour = inputPlayable.GetBehaviour();

                if(inputBehaviour != null)
                {
                    // A negative preload time is clamped to zero so the window never starts after
                    // the clip.
                    double preloadTime = System.Math.Max(0.0, inputBehaviour.preloadTime);
                    // Check if video clip playback is outside the valid range.
                    if (m_Director.time >= clip.start + clip.duration || m_Director.time <= clip.start - preloadTime)
                    {
                        inputBehaviour.StopVideo();
                    }
                    // Check if video clip playback is outside the start but within the preload.
                    else if (m_Director.time > clip.start - preloadTime)
                    {
                        inputBehaviour.PrepareVideo();
                    }
                }
                
                ++i;
            }
        }
    }

    /// <summary>
    /// A Timeline Track that controls video clips.
    /// </summary>
    [TrackClipType(typeof(VideoScriptPlayableAsset))]
    [TrackColor(0.008f, 0.698f, 0.655f)]
    [System.Serializable]
    public class VideoScriptPlayableTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var playableDirector = go.GetComponent<PlayableDirector>();

            ScriptPlayable<VideoSchedulerPlayableBehaviour> playable = ScriptPlayable<VideoSchedulerPlayableBehaviour>.Create(graph, inputCount);

            var behaviour = playable.GetBehaviour();
            if (behaviour != null)
            {
                behaviour.director = playableDirector;
                behaviour.clips = GetClips();
            }

            return playable;
        }
    }
}
