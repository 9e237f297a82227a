/*
 * Full-screen video action data holding read-only references to an IW_VideoPlayer and an
 * IW_WebVideoPlayer, which are set only through serialization. This class does not check whether
 * either is assigned.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using System;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_VideoFullScreenView : IW_GimmickActionCluster
    {
        [SerializeField]
        IW_VideoPlayer videoPlayer_;
        [SerializeField]
        IW_WebVideoPlayer webVideoPlayer_;

        public IW_VideoPlayer VideoPlayer { get => videoPlayer_; }
        public IW_WebVideoPlayer WebVideoPlayer { get => webVideoPlayer_; }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.VideoFullScreenView;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
