namespace IwSdk.Component.Gimmick.Action.Control
{
    using UnityEngine;

    using IwSdk.Common.Constant;

    /// <summary>
    /// アクション制御エレメント [何もしない]
    /// </summary>
    public class IW_ActionControlElement_None : IW_ActionControlElement
    {
        /// <inheritdoc/>
        public override IW_ActionControlType GetControlType() { return IW_ActionControlType.None; }
    }
}
