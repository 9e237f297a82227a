using UnityEngine.Playables;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Drives a timeline's director for the timeline actions: play from a time (a negative time plays
    /// from the start), pause, resume, stop and seek.
    /// </summary>
    public static class IW_TimelineOperate
    {
        public static double GetMaxTime(PlayableDirector director)
        {
            return director == null ? 0d : director.duration;
        }

        public static void Play(PlayableDirector director, double time)
        {
            if (director == null)
            {
                return;
            }
            director.time = time < 0d ? 0d : time;
            director.Play();
            director.Evaluate();
        }

        public static void Pause(PlayableDirector director)
        {
            director?.Pause();
        }

        public static void Resume(PlayableDirector director)
        {
            director?.Resume();
        }

        public static void Stop(PlayableDirector director)
        {
            director?.Stop();
        }

        public static void SetCurrentTime(PlayableDirector director, double time)
        {
            if (director == null)
            {
                return;
            }
            director.time = time;
            director.Evaluate();
        }
    }
}
