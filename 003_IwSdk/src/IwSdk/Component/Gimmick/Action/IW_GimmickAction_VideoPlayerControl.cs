/*
 * Video-player control action data: the IW_VideoPlayer to drive, the control type, a clip or clip
 * index, and a start time. It reports the VideoPlayer action type and returns false from
 * CorrectReceiver unconditionally.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using System;
using UnityEngine;
using UnityEngine.Video;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_VideoPlayerControl : IW_GimmickActionCluster
    {
        [SerializeField]
        private IW_VideoPlayer controlVideoPlayer_ = null;
        [SerializeField]
        private IW_VideoPlayer.ControlType controlType_ = IW_VideoPlayer.ControlType.None;
        [SerializeField]
        private VideoClip playVideoClip_ = null;
        /// <summary>
        /// Defaults to -1. Unlike the player, control type and clip, OnReset does not reset it, and
        /// startTime_ likewise keeps its value.
        /// </summary>
        [SerializeField]
        int playClipIdx_ = -1;
        [SerializeField]
        float startTime_ = 0;

        public IW_VideoPlayer ControlVideoPlayer { get => controlVideoPlayer_; set => controlVideoPlayer_ = value; }
        public IW_VideoPlayer.ControlType ControlType { get => controlType_; set => controlType_ = value; }
        /// <summary>
        /// No setter, so the clip can only come from serialized data.
        /// </summary>
        public VideoClip PlayVideoClip { get => playVideoClip_; }
        public int PlayClipIdx { get => playClipIdx_; set => playClipIdx_ = value; }
        public float StartTime { get => startTime_; set => startTime_ = value; }


        /// <summary>
        /// Returns the same field as the ControlType property.
        /// </summary>
        public IW_VideoPlayer.ControlType GetControlType()
        {
            return controlType_;
        }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.VideoPlayer;
        }


        protected override void OnReset()
        {
            base.OnReset();

            // メンバ初期化
            controlVideoPlayer_ = null;
            controlType_ = IW_VideoPlayer.ControlType.None;
            playVideoClip_ = null;
        }

        public override bool CorrectReceiver(IW_GimmickBase gimmic, IW_GimmickTriggerCluster trigger)
        {
            return false;
        }
    }
}
