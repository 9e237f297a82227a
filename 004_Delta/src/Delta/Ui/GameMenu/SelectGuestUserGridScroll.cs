/*
 * Defines a grid list of guest users in which each cell passes its CharacterData-backed entry to a
 * NodeSelectGuestUser. After the node is filled in, the data's onCreate receives the node so the
 * owner can adjust or track it.
 */
using UnityEngine.UI;
using UnityEngine;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;
using Delta.Sound;
using Delta.Core.Language;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Core.Animation.Skeletal;
using Delta.Core.Definition;
using Delta.Core.MasterDB;
using Delta.Core.Page;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// セルの実装
    /// </summary>
    public class SelectGuestUserGridScrollCell : GridScrollCell<SelectGuestUserGridScrollData>
    {
        /// <summary>
        /// ノード部分のReferenceObject
        /// </summary>
        [SerializeField]
        private NodeSelectGuestUser node;

        /// <summary>
        /// 更新
        /// </summary>
        public override void UpdateData(int _index, SelectGuestUserGridScrollData _data)
        {
            // Stores the index and data in the base class before the node is filled.
            base.UpdateData(_index, _data);

            // The node gets the whole entry, including info and selectFunc.
            this.node.SetInfo(_data);

            // Runs on each bind after SetInfo, so the owner sees the node already showing this
            // guest. It is called without a null check.
            _data.onCreate(node);
        }
    }

    /// <summary>
    /// データの実装
    /// </summary>
    public class SelectGuestUserGridScrollData : GridScrollData
    {
        /// <summary>
        /// 選択時
        /// </summary>
        public System.Action<SelectGuestUserGridScrollData, NodeSelectGuestUser> selectFunc;

        /// <summary>
        /// 評価UI作成時コールバック
        /// </summary>
        public System.Action<NodeSelectGuestUser> onCreate;

        /// <summary>
        /// アイテムのマスタデータ
        /// </summary>
        public CharacterData info { get; set; }
    }

    /// <summary>
    /// ScrollViewの実装
    /// </summary>
    public class SelectGuestUserGridScrollView : GridScrollView<SelectGuestUserGridScrollCell, SelectGuestUserGridScrollData>
    {

    }
}
