/*
 * Action that reports the OperateParticle type and holds one serialized Command, read through
 * GetCommand, which defaults to Stop.
 */
using IwSdk.Common.Constant;
using System;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_OperateParticle : IW_GimmickActionCluster
    {
        public enum Command
        {
            /// <summary>
            /// Stop is the first member, so its underlying value is 0 and default(Command) is Stop.
            /// </summary>
            Stop,
            Play,
            // The same values under the names the app uses.
            PLAY = Play, STOP = Stop,
        }

        [SerializeField] private Command command_ = Command.Stop;

        public Command GetCommand() { return command_;}

        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.OperateParticle;

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
