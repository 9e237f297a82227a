namespace IwSdk.Component.Gimmick.Action.Control
{
    using UnityEngine;

    using IwSdk.Common.Constant;

    /// <summary>
    /// アクション制御エレメント  [任意時間の経過待ち]
    /// </summary>
    public class IW_ActionControlElement_Time_Wait : IW_ActionControlElement
    {
        /// <summary>
        /// 経過待ち秒
        /// </summary>
        [SerializeField]
        private float waitSeconds_ = 0;

        /// <summary>
        /// 待ち秒を取得
        /// </summary>
        public float WaitSeconds { get { return waitSeconds_; } }

        /// <inheritdoc/>
        public override IW_ActionControlType GetControlType() { return IW_ActionControlType.Time_Wait; }
    }
}
