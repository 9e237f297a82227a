/*
 * Timeline action data. The operation and second are authored fields, while execAction_ and
 * execTime_ are separate runtime values set together through SetExecInformation.
 * GetPlayableDirector finds the director to drive from the receiver list, and CorrectReceiver
 * returns false unconditionally.
 */
using IwSdk.Common.Constant;
using UnityEngine;
using UnityEngine.Playables;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_Timeline : IW_GimmickActionCluster
    {
        [SerializeField]
        public TimelineAction timelineOperation;
        [SerializeField]
        public double second;
        [SerializeField]
        public bool preventMultiplePlay;
        [SerializeField]
        public bool emergencyCall;

        /// <summary>
        /// Private and not marked SerializeField, so Unity does not save it with the scene. It
        /// holds only what SetExecInformation last set.
        /// </summary>
        TimelineAction execAction_;
        public TimelineAction ExecAction => execAction_;
        double execTime_;
        public double ExecTime => execTime_;

        public void SetExecInformation(TimelineAction action, double tm)
        {
            execAction_ = action;
            execTime_ = tm;
        }

        /// <summary>
        /// None through SetCurrent take the values 0 to 5. Each upper-case alias shares its
        /// counterpart's value, and OPERATION_A, which follows SETCURRENTTIME, takes 6.
        /// </summary>
        public enum TimelineAction
        {
            None,
            Play,
            Stop,
            Pause,
            Resume,
            SetCurrent,
            // The same values under the names the app uses, then a further value (OPERATION_A).
            PLAY = Play, STOP = Stop, PAUSE = Pause, RESUME = Resume, SETCURRENTTIME = SetCurrent, OPERATION_A,
        }

        public TimelineAction GetTimelineOperation()
        {
            return timelineOperation;
        }

        public double GetSecond()
        {
            return second;
        }

        public void SetSecond(double sec)
        {
            second = sec;
        }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.Timeline;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }
        public override bool CorrectReceiver(IW_GimmickBase gimmic, IW_GimmickTriggerCluster trigger)
        {
            return false;
        }

        public PlayableDirector GetPlayableDirector()
        {
            // Returns the PlayableDirector of the first receiver, in list order, that has one,
            // skipping null receivers. Returns null when no receiver has a director.
            var recs = GetReceiver();
            foreach (var rec in recs)
            {
                if (rec == null)
                {
                    continue;
                }
                var playable = rec.GetComponent<PlayableDirector>();
                if (playable != null)
                {
                    return playable;
                }
            }
            return null;
        }
    }
}
