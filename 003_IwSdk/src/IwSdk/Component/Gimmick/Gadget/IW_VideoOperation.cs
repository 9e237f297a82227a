/*
 * Sends play, stop, pause, next and previous commands to a target IW_VideoPlayer. One static
 * VideoOperationFunc, shared by all instances, carries out the commands and receives this object's
 * IW_GimmickSynchronize, the target and the ControlType. A command is dropped unless a target is
 * assigned and the function has been set. Awake registers a VideoPlayer action with the
 * synchronize component, and OnReset builds a trigger cluster of type None whose action cluster
 * lists this object as a receiver.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Condition;
using IwSdk.Component.Gimmick.Area;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    public class IW_VideoOperation : IW_GimmickBase
    {
        [SerializeField]
        public IW_VideoPlayer operationTargetVideo_=null;

        /// <summary>
        /// Because the field is static, setting OperationFunc once changes it for every
        /// IW_VideoOperation object; from outside it can only be written.
        /// </summary>
        private static VideoOperationFunc videoOperationFunc;

        /// <summary>VideoOperationに登録する操作関数</summary>
        public static VideoOperationFunc OperationFunc
        {
            set
            {
                videoOperationFunc = value;
            }
        }

        private bool IsOperation
        {
            get
            {
                return (operationTargetVideo_ != null && videoOperationFunc != null);
            }
        }

        //プレイヤー操作の同期情報を登録
        void Awake()
        {
            // Nothing is registered when the object lacks an IW_GimmickSynchronize; the size
            // passed is the one the action cluster reports for the VideoPlayer type.
            IW_GimmickSynchronize sync = GetComponent<IW_GimmickSynchronize>();
            if (sync != null)
            {
                sync.AddAction(IW_GimmickActionType.VideoPlayer, IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.VideoPlayer));
            }
        }

        protected override void OnReset()
        {
            base.OnReset();

            MakeTriggerCluster(IW_GimmickTriggerType.None, true);
            IW_GimmickTriggerCluster trigger = GetTriggerList()[0].GetComponent<IW_GimmickTriggerCluster>();
            IW_GimmickActionCluster action = trigger.MakeActionCluster(IW_GimmickActionType.None, true);
            // The receiver is added only when an action cluster was created.
            if(action != null )
            {
                action.AddReceiver(gameObject);
            }
        }

        /// <summary>再生する</summary>
        public void Play()
        {
            if (IsOperation)
            {
                // The synchronize component is looked up on each call and passed as found, which
                // is null if the object has none.
                videoOperationFunc((GetComponent<IW_GimmickSynchronize>()), operationTargetVideo_, IW_VideoPlayer.ControlType.Play);
            }
        }
        /// <summary>停止する</summary>
        public void Stop()
        {
            if (IsOperation)
            {
                videoOperationFunc(GetComponent<IW_GimmickSynchronize>(), operationTargetVideo_, IW_VideoPlayer.ControlType.Stop);
            }
        }
        /// <summary>一時停止する</summary>
        public void Pause()
        {
            if (IsOperation)
            {
                videoOperationFunc(GetComponent<IW_GimmickSynchronize>(), operationTargetVideo_, IW_VideoPlayer.ControlType.Pause);
            }
        }
        /// <summary>ひとつ先の動画を流す</summary>
        public void Next()
        {
            if (IsOperation)
            {
                videoOperationFunc(GetComponent<IW_GimmickSynchronize>(), operationTargetVideo_, IW_VideoPlayer.ControlType.Next);
            }
        }
        /// <summary>ひとつ前の動画を流す</summary>
        public void Prev()
        {
            if (IsOperation)
            {
                videoOperationFunc(GetComponent<IW_GimmickSynchronize>(), operationTargetVideo_, IW_VideoPlayer.ControlType.Prev);
            }
        }

        /// <summary>
        /// 動画操作の指定
        /// </summary>
        public delegate void VideoOperationFunc(IW_GimmickSynchronize sync, IW_VideoPlayer gmk, IW_VideoPlayer.ControlType type);
    }
}
