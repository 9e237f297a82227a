/*
 * Defines a grid list of small profile cards, where each cell draws a NodeProfileSmall and routes
 * taps to its data. Binding a cell pushes data.uiInfo into the node and points every non-null
 * collider at data.OnClick, which calls the owner's selectFunc. The view redraws cells after user
 * base info changes, either all of them or only those whose display controller holds the given
 * uuid.
 */
using UnityEngine.UI;
using UnityEngine;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;
using Delta.Sound;
using Delta.Core.Language;
using Delta.Core.Animation.Skeletal;
using Delta.Core.Definition;
using Delta.Core.Utility;
using Delta.Ui.Base;
using Delta.Ui.Layout;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Delta.Core.Page;
using System;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// スクロールに使用するセルデータ
    /// </summary>
    public class ProfileSmallGridScrollCell : GridScrollCell<ProfileSmallGridScrollData>
    {
        /// <summary>
        /// The card node. SetInfo calls it only when it is assigned.
        /// </summary>
        [SerializeField]
        public NodeProfileSmall node;

        /// <summary>
        /// Several tap areas on one card, all sharing the same handler.
        /// </summary>
        [SerializeField]
        private UiColliderCallbacker[] uiColliders;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void UpdateData(int _index, ProfileSmallGridScrollData _data)
        {
            // Stores the data before SetInfo reads it.
            base.UpdateData(_index, _data);

            // The node and the tap handlers are both refreshed on every bind.
            SetInfo();
        }

        // 情報をセット
        public void SetInfo()
        {
            // Skipped when no node is assigned.
            node?.SetInfo(data.uiInfo);

            // コールバックを設定
            if (uiColliders != null)
            {
                // Each collider in the array gets the same handler, and null entries are skipped.
                foreach (var uiCollider in uiColliders)
                {
                    if (uiCollider != null)
                    {
                        // Handlers are cleared before the new one is set, so a reused card calls
                        // only the current data's OnClick.
                        uiCollider.Initialize();
                        uiCollider.ClearCallback();
                        // The handler is bound to the current data object, so a tap reports the
                        // entry shown at that moment.
                        uiCollider.Callback = data.OnClick;
                    }
                }
            }
        }

        /// <summary>
        /// データチェック
        /// </summary>
        public void IsData()
        {
            // Gives the cell an empty data object when none has been bound.
            if (mData == null)
            {
                //作成
                mData = new ProfileSmallGridScrollData();
            }
        }
    }

    /// <summary>
    /// スクロールに使用するデータ
    /// </summary>
    public class ProfileSmallGridScrollData : GridScrollData
    {
        //! 選択時のデリゲート
        public System.Action<ProfileSmallGridScrollData> selectFunc;

        //! 自分が何個目かを保存しておく
        public int id;

        /// <summary>
        /// Profile values passed to the node on each SetInfo call.
        /// </summary>
        public NodeProfileSmall.ProfileInfo uiInfo { get; set; }

        /// <summary>
        /// ボタンが押されたらやること
        /// </summary>
        public void OnClick()
        {
            // Does nothing when selectFunc is null.
            if (this.selectFunc != null) this.selectFunc(this);
        }
    }

    //スクロールビュー
    public class ProfileSmallGridScrollView : GridScrollView<ProfileSmallGridScrollCell, ProfileSmallGridScrollData>
    {
        /// <summary>
        /// ユーザーベース情報が更新されたら通知が来る。該当UUIDが見つかれば最新情報に更新する。
        /// </summary>
        /// <param name="uuid"></param>
        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            // 全セルを走査
            foreach (var cell in mCellList)
            {
                // Cells whose node has no display controller are not redrawn.
                if (cell.node.userBaseInfoDisplayController != null)
                {
                    // uuidが指定されていない、又は指定UUIDと一致したら
                    if (string.IsNullOrEmpty(uuid) || uuid == cell.node.userBaseInfoDisplayController.uuid)
                    {
                        // 表示用情報を更新
                        cell.UpdateData(cell.index, cell.data);
                    }
                }
            }
        }
    }
}
