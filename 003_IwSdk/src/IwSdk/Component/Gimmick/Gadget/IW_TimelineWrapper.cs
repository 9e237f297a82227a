/*
 * Wraps a PlayableDirector with methods that tolerate null: each returns 0.0 or does nothing when
 * given null, and otherwise reads duration or time or calls the matching director method.
 * GetMaxTime and GetCurrentTime are instance methods and need an object, while the control methods
 * are static.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    using UnityEngine.Playables;

    public class IW_TimelineWrapper
    {
        /// <summary>
        /// 指定タイムラインの最大時間を取得
        /// </summary>
        public double GetMaxTime(PlayableDirector timeline)
        {
            if(timeline == null)
            {
                return 0.0;
            }
            return timeline.duration;
        }
        /// <summary>
        /// 指定タイムラインの現在時刻を取得
        /// </summary>
        public double GetCurrentTime(PlayableDirector timeline)
        {
            if(timeline == null)
            {
                return 0.0;
            }
            return timeline.time;
        }

        /// <summary>タイムラインを再生する</summary>
        public static void Play(PlayableDirector timeline, double start)
        {
            if (timeline == null)
            {
                return;
            }

            // A negative start keeps the current time, so Play(timeline, -1) continues from the
            // director's present position; 0 or more jumps first, so 2.5 starts at 2.5 seconds.
            if(start >= 0)
            {
                timeline.time = start;
            }
            timeline.Play();
        }

        /// <summary>ポーズする</summary>
        public static void Pause(PlayableDirector timeline)
        {
            if (timeline == null)
            {
                return;
            }

            // Pause acts only on a playing director and Resume only on a paused one, so calling
            // either in the wrong state, such as Pause after Stop, changes nothing.
            if (timeline.state == PlayState.Playing)
            {
                timeline.Pause();
            }
        }

        /// <summary>再開する</summary>
        public static void Resume(PlayableDirector timeline)
        {
            if (timeline == null)
            {
                return;
            }
            if (timeline.state == PlayState.Paused)
            {
                timeline.Resume();
            }
        }

        /// <summary>現在のタイムラインの時刻を設定</summary>
        public static void SetCurrentTime(PlayableDirector timeline, double time)
        {
            if (timeline == null)
            {
                return;
            }
            // The time is set without a state check, so this works whether the director is
            // playing, paused or stopped.
            timeline.time = time;
        }

        /// <summary>タイムラインを停止する</summary>
        public static void Stop(PlayableDirector timeline)
        {
            if (timeline == null)
            {
                return;
            }
            timeline.Stop();
        }
    }
}
