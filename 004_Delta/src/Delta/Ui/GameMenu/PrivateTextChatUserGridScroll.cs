/*
 * Defines a grid list of users for private text chat, where each cell passes its profile info to a
 * NodePrivateTextChatUser. Binding or refreshing a cell pushes data.uiInfo into the node and makes
 * a tap call the node's OnClickRight. The view redraws cells when user base info changes, either
 * all of them or those matching a uuid, and updates one cell's name by uuid.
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
    public class PrivateTextChatUserGridScrollCell : GridScrollCell<PrivateTextChatUserGridScrollData>
    {
        /// <summary>
        /// The node that draws the row. SetInfo calls it only when it is assigned.
        /// </summary>
        [SerializeField]
        public NodePrivateTextChatUser node;

        /// <summary>
        /// Tap target. Its handler is rebuilt on every SetInfo call.
        /// </summary>
        [SerializeField]
        UiColliderCallbacker uiCollider;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void UpdateData(int _index, PrivateTextChatUserGridScrollData _data)
        {
            // The base class stores the data first, because SetInfo reads it through the data
            // property.
            base.UpdateData(_index, _data);

            // The display and tap handler are refreshed from the stored data.
            SetInfo();
        }

        // 情報をセット
        public void SetInfo()
        {
            // Passes the current uiInfo to the node. With no node assigned, this step is skipped.
            node?.SetInfo(data.uiInfo);

            // コールバックを設定
            if (uiCollider != null)
            {
                // The collider is initialized and its handlers cleared before the new one is set,
                // so reused cells do not call stale handlers.
                uiCollider.Initialize();
                uiCollider.ClearCallback();
                // A tap goes to the node's OnClickRight rather than to the data's OnClick.
                uiCollider.Callback = node.OnClickRight;
            }
        }

        /// <summary>
        /// データチェック
        /// </summary>
        public void IsData()
        {
            // Creates an empty data object when none has been bound yet, so later reads of data
            // find an object.
            if (mData == null)
            {
                //作成
                mData = new PrivateTextChatUserGridScrollData();
            }
        }
    }

    /// <summary>
    /// スクロールに使用するデータ
    /// </summary>
    public class PrivateTextChatUserGridScrollData : GridScrollData
    {
        //! 選択時のデリゲート
        public System.Action<PrivateTextChatUserGridScrollData> selectFunc;

        //! 自分が何個目かを保存しておく
        public int id;

        /// <summary>
        /// Profile shown by the node. UpdateName writes its name field directly.
        /// </summary>
        public NodePrivateTextChatUser.ProfileInfo uiInfo { get; set; }

        /// <summary>
        /// ボタンが押されたらやること
        /// </summary>
        public void OnClick()
        {
            // A tap does nothing when no selectFunc has been set.
            if (this.selectFunc != null) this.selectFunc(this);
        }
    }

    //スクロールビュー
    public class PrivateTextChatUserGridScrollView : GridScrollView<PrivateTextChatUserGridScrollCell, PrivateTextChatUserGridScrollData>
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
                // Cells whose node has no display controller are skipped even when the uuid
                // matches.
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

        // 名前変更が来たらその項目だけ更新する
        public void UpdateName(string uuid, string name)
        {
            // 全セルを走査
            foreach (var cell in mCellList)
            {
                // IDチェック
                if (uuid == cell.data.uiInfo.uuId)
                {
                    // The name is changed on the entry before the redraw, so the node shows it.
                    cell.data.uiInfo.name = name;
                    // Only the first cell whose uuId matches is redrawn. Entries not in mCellList
                    // are changed only when they are bound again.
                    cell.UpdateData(cell.index, cell.data);
                    break;
                }
            }
        }
    }
}
