/*
 * Action data naming a set of cameras with an array of on/off flags and an optional
 * IW_StreamingOBS reference. Beyond reporting its type, it adds no behavior.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_TargetTextureCameraActive : IW_GimmickActionCluster
    {
        public const int MAX_TARGET_CAMERA = 16;

        [SerializeField]
        public List<Camera> cameras = new List<Camera>();
        /// <summary>
        /// Created with MAX_TARGET_CAMERA (16) entries, while this class puts no such cap on the
        /// cameras list.
        /// </summary>
        [SerializeField]
        public bool[] active = new bool[MAX_TARGET_CAMERA];

        [SerializeField]
        IW_StreamingOBS setStreamingOBS;
        public IW_StreamingOBS TargetStreamingOBS { get => setStreamingOBS; set => setStreamingOBS = value; }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.TargetTextureCameraActive;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
