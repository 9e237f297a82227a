/*
 * Defines cells and data for a voice-chat user list, with each cell drawing a NodeVoiceChatUser.
 * Binding pushes data.uiInfo into the node and rebinds the collider to data.OnClick, which passes
 * the entry to the owner's selectFunc.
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
    public class VoiceChatUserGridScrollCell : GridScrollCell<VoiceChatUserGridScrollData>
    {
        /// <summary>
        /// The node that draws the user row. SetInfo calls it only when it is assigned.
        /// </summary>
        [SerializeField]
        public NodeVoiceChatUser node;

        /// <summary>
        /// Tap target. It is rebound on every SetInfo call.
        /// </summary>
        [SerializeField]
        private UiColliderCallbacker uiCollider;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void UpdateData(int _index, VoiceChatUserGridScrollData _data)
        {
            // The base class stores the data before SetInfo reads it.
            base.UpdateData(_index, _data);

            // The display and tap handler are refreshed together.
            SetInfo();
        }

        // 情報をセット
        public void SetInfo()
        {
            // Skipped when no node is assigned.
            node?.SetInfo(data.uiInfo);

            // コールバックを設定
            if (uiCollider != null)
            {
                // Initialized and cleared before the new handler is set, so a reused cell calls
                // only the current entry's OnClick.
                uiCollider.Initialize();
                // Removes handlers left from earlier binds.
                uiCollider.ClearCallback();
                // A tap calls OnClick on the data bound at this moment.
                uiCollider.Callback = data.OnClick;
            }
        }

        /// <summary>
        /// データチェック
        /// </summary>
        public void IsData()
        {
            // Creates an empty data object when the cell has none.
            if (mData == null)
            {
                //作成
                mData = new VoiceChatUserGridScrollData();
            }
        }
    }

    /// <summary>
    /// スクロールに使用するデータ
    /// </summary>
    public class VoiceChatUserGridScrollData : GridScrollData
    {
        //! 選択時のデリゲート
        public System.Action<VoiceChatUserGridScrollData> selectFunc;

        //! 自分が何個目かを保存しておく
        public int id;

        /// <summary>
        /// Profile values passed to the node.
        /// </summary>
        public NodeVoiceChatUser.ProfileInfo uiInfo { get; set; }

        /// <summary>
        /// ボタンが押されたらやること
        /// </summary>
        public void OnClick()
        {
            // A tap does nothing when selectFunc is null.
            if (this.selectFunc != null) this.selectFunc(this);
        }
    }
}
