namespace IwSdk.Component.Gimmick.Action.Control
{
    using UnityEngine;

    using IwSdk.Common.Constant;

    /// <summary>
    /// アクション制御エレメント  [指定した要素ラベルからの再開]
    /// </summary>
    public class IW_ActionControlElement_Specific_Flow : IW_ActionControlElement
    {
        /// <summary>
        /// 対象要素ラベル値
        /// </summary>
        [SerializeField]
        private string command_ = "";
        /// <summary>
        /// 相手要素
        /// </summary>
        [SerializeField]
        private IW_GimmickActionCluster toElement_ = default;

        /// <summary>
        /// 名前タグを取得
        /// </summary>
        public string Command { get { return command_; } }

        /// <inheritdoc/>
        public override IW_ActionControlType GetControlType() { return IW_ActionControlType.Specific_Flow; }

        /// <summary>
        /// 相手要素
        /// </summary>
        public IW_GimmickActionCluster ToElement { get { return toElement_; } }
    }
}
