/*
 * Keeps a list of gimmicks registered by stage generation, with nulls and duplicates rejected on
 * insert. TargetGimmicks returns the list object itself, so callers can change it directly,
 * outside that check.
 */
namespace IwSdk.Component.Area
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;

    using IwSdk.Component.Gimmick;

    /// <summary>
    /// 存在するギミックを対象に選択状態を管理するエリア
    /// </summary>
    public class IW_GimmickSelectableArea : IW_AreaBase
    {
        /// <summary>
        /// 対象ギミックリスト
        /// </summary>
        private List<IW_GimmickBase> targetGimmickList_ = new List<IW_GimmickBase>();

        /// <summary>
        /// 対象ギミックリストを取得
        /// </summary>
        public List<IW_GimmickBase> TargetGimmicks { get { return targetGimmickList_; } }

        /// <summary>
        /// ステージ生成したギミックを追加
        /// </summary>
        /// <param name="gmk">対象ギミック</param>
        public void SetTargetGimmick(IW_GimmickBase gmk)
        {
            // 無効値を確認、同じ物が未設定なら新規追加
            if (gmk != null && targetGimmickList_.Contains(gmk) == false)
            {
                // Contains is a linear search, so each registration costs time in proportion to
                // the list size.
                targetGimmickList_.Add(gmk);
            }
        }
    }
}
