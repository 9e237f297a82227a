/*
 * Marker element whose only behavior is to report the ClickOrKey_Wait control type.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action.Control
{
    public class IW_ActionControlElement_ClickOrKey_Wait : IW_ActionControlElement
    {
        public override IW_ActionControlType GetControlType()
        {
            return IW_ActionControlType.ClickOrKey_Wait;
        }
    }
}
