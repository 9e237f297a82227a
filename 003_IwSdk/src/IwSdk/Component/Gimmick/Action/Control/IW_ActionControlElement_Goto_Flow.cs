/*
 * Control element that turns its configured target action cluster into that cluster's index in the
 * action list of the trigger it belongs to. The index is -1 when the element has no owning
 * control, no target, or a target missing from the list.
 */
namespace IwSdk.Component.Gimmick.Action.Control
{
    using UnityEngine;

    using IwSdk.Common.Constant;

    /// <summary>
    /// アクション制御エレメント [指定番号からの再開]
    /// </summary>
    public class IW_ActionControlElement_Goto_Flow : IW_ActionControlElement
    {
        /// <summary>
        /// 相手要素
        /// </summary>
        [SerializeField]
        private IW_GimmickActionCluster toElement_ = default;

        /// <inheritdoc/>
        public override IW_ActionControlType GetControlType() { return IW_ActionControlType.Goto_Flow; }

        /// <summary>
        /// 所属したトリガー要素に並ぶ順番のアクション要素でアサインされた番号を取得
        /// </summary>
        /// <returns>アサインする番号</returns>
        public int GetAssign()
        {
            // 所属制御要素を取得
            var control = GetBelongControlAction();
            // Returning early here avoids calling GetBelongTrigger on a null control.
            if (control == null) { return -1; }

            // 並んでいるアクションリストを取得
            var alist = control.GetBelongTrigger().GetActionList();
            // 相手要素と同じ要素のインデックスを返す
            if (toElement_ != null)
            {
                for (int i = 0; i < alist.Count; i++)
                {
                    var go = alist[i];
                    // Matches by GameObject, so any list entry on the target's GameObject counts,
                    // and null entries are skipped. Example: with list [A, null, B] and the target
                    // on B's GameObject, the result is 2.
                    if (go != null && toElement_.gameObject == go.gameObject)
                    {
                        return i;
                    }
                }
            }
            // 無効値
            return -1;
        }
    }
}
