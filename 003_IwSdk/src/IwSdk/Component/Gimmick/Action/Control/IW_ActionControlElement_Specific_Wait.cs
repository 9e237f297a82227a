namespace IwSdk.Component.Gimmick.Action.Control
{
    using UnityEngine;

    using IwSdk.Common.Constant;

    /// <summary>
    /// アクション制御エレメント  [指定メッセージの受信待ち]
    /// </summary>
    public class IW_ActionControlElement_Specific_Wait : IW_ActionControlElement
    {
        /// <summary>
        /// 対象要素ラベル値
        /// </summary>
        [SerializeField]
        private string command_ = "";

        /// <summary>
        /// 名前タグを取得
        /// </summary>
        public string Command { get { return command_; } }

        /// <inheritdoc/>
        public override IW_ActionControlType GetControlType() { return IW_ActionControlType.Specific_Wait; }
    }
}
