/*
 * Exposes timeline control as a gimmick. It holds a PlayableDirector and forwards Play, Pause,
 * Resume, SetCurrentTime and Stop to a callback registered with SetOperateFunction, passing
 * itself, the operation and a time. Until a callback is registered, each control call does
 * nothing. OnReset builds a trigger cluster of type None and gives its first listed trigger a
 * Timeline action cluster.
 */
using UnityEngine;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Gadget
{
    using UnityEngine.Playables;

    public class IW_Timeline : IW_GimmickBase
    {
        [SerializeField]
        private PlayableDirector timelineObject;
        /// <summary>
        /// Holds a single callback; each SetOperateFunction call replaces the previous one, and
        /// passing null turns the control calls back into no-ops.
        /// </summary>
        private OperateFunction operateFunction_;

        /// <summary>再生イベント登録関数</summary>
        public void SetOperateFunction(OperateFunction func)
        {
            operateFunction_ = func;
        }

        /// <summary>再生するタイムラインを取得</summary>
        public PlayableDirector GetPlayableDirector()
        {
            return timelineObject;
        }

        protected override void OnReset()
        {
            base.OnReset();
            MakeTriggerCluster(IW_GimmickTriggerType.None, true);
            IW_GimmickTriggerCluster trigger = GetTriggerList()[0].GetComponent<IW_GimmickTriggerCluster>();
            trigger.MakeActionCluster(IW_GimmickActionType.Timeline, true);
        }

        /// <summary>タイムライン再生する</summary>
        /// <param name="start">開始時間(0以上の場合は指定秒で再生する)</param>
        public void Play(float start = 0)
        {
            if (operateFunction_ != null)
            {
                // start is widened from float to double and passed unchanged, so the default call
                // sends 0.
                operateFunction_.Invoke(this, Action.IW_GimmickAction_Timeline.TimelineAction.Play, start);
            }
        }

        /// <summary>ポーズする</summary>
        public void Pause()
        {
            if (operateFunction_ != null)
            {
                // Pause, Resume and Stop send the director's current time instead of a caller
                // value, so the callback receives the position at the moment of the call.
                operateFunction_.Invoke(this, Action.IW_GimmickAction_Timeline.TimelineAction.Pause, timelineObject.time);
            }
        }

        /// <summary>再開する</summary>
        public void Resume()
        {
            if (operateFunction_ != null)
            {
                operateFunction_.Invoke(this, Action.IW_GimmickAction_Timeline.TimelineAction.Resume, timelineObject.time);
            }
        }

        /// <summary>現在のタイムラインの時刻を設定</summary>
        public void SetCurrentTime(float time)
        {
            if (operateFunction_ != null)
            {
                operateFunction_.Invoke(this, Action.IW_GimmickAction_Timeline.TimelineAction.SetCurrent, time);
            }
        }

        /// <summary>タイムラインを停止する</summary>
        public void Stop()
        {
            if (operateFunction_ != null)
            {
                operateFunction_.Invoke(this, Action.IW_GimmickAction_Timeline.TimelineAction.Stop, timelineObject.time);
            }
        }

        public delegate void OperateFunction(IW_GimmickBase gimmick, Action.IW_GimmickAction_Timeline.TimelineAction operation, double time);
    }
}
