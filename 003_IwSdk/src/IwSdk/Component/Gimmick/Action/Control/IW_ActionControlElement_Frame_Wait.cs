/*
 * Element holding a serialized frame count, waitFrame_, exposed read-only through WaitFrame, and
 * reporting the Frame_Wait control type.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action.Control
{
    public class IW_ActionControlElement_Frame_Wait : IW_ActionControlElement
    {
        [SerializeField]
        int waitFrame_;
        public int WaitFrame { get => waitFrame_; }

        public override IW_ActionControlType GetControlType()
        {
            return IW_ActionControlType.Frame_Wait;
        }
    }
}
