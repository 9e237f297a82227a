/*
 * Web video action data holding one VideoOperation value, readable and writable through Operation.
 */
using IwSdk.Common.Constant;
using System;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_WebVideoPlayer : IW_GimmickActionCluster
    {
        /// <summary>
        /// None through Reload take the values 0 to 4. Among the aliases, STOP equals Pause (3) and
        /// END equals Stop (2), while URLSet is set explicitly to 5.
        /// </summary>
        public enum VideoOperation
        {
            None,
            Play,
            Stop,
            Pause,
            Reload,
            // The same values under the names the app uses, then a further value (URLSet).
            PLAY = Play, STOP = Pause, END = Stop, RELOAD = Reload, URLSet = Reload + 1,
        }

        [SerializeField]
        VideoOperation videoOperation_;

        public VideoOperation Operation { get => videoOperation_; set => videoOperation_ = value; }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.WebVideoPlayer;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }

    }
}
