namespace IwSdk.Component.Gimmick.Action.Control
{
    using UnityEngine;

    using IwSdk.Common.Constant;

    /// <summary>
    /// アクション制御エレメント  [所属トリガー制御要素の再実行待ち]
    /// </summary>
    public class IW_ActionControlElement_ReTrigger_Wait : IW_ActionControlElement
    {
        /// <inheritdoc/>
        public override IW_ActionControlType GetControlType() { return IW_ActionControlType.ReTrigger_Wait; }
    }
}
