/*
 * Defines a grid list of worlds in which each cell passes its entry, holding WorldInfo and a
 * thumbnail Image reference, to a NodeSelectMyWorld. The cell does no other work, so display and
 * tap handling depend on what the node does with the entry.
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
    public class SelectMyWorldGridScrollCell : GridScrollCell<SelectMyWorldGridScrollData>
    {
        /// <summary>
        /// ノード部分のReferenceObject
        /// </summary>
        [SerializeField]
        private NodeSelectMyWorld node;

        /// <summary>
        /// 更新
        /// </summary>
        public override void UpdateData(int _index, SelectMyWorldGridScrollData _data)
        {
            // The base class records the index and data first.
            base.UpdateData(_index, _data);

            // The node receives the whole entry on every bind. Unlike the category and guest
            // grids, no onCreate step follows.
            this.node.SetInfo(_data);
        }
    }

    /// <summary>
    /// データの実装
    /// </summary>
    public class SelectMyWorldGridScrollData : GridScrollData
    {
        /// <summary>
        /// 選択時
        /// </summary>
        public System.Action<SelectMyWorldGridScrollData> selectFunc;

        /// <summary>
        /// アイテムのマスタデータ
        /// </summary>
        public WorldInfo info { get; set; }

        /// <summary>
        /// サムネイル
        /// </summary>
        public Image thumbnail { get; set; }
    }

    /// <summary>
    /// ScrollViewの実装
    /// </summary>
    public class SelectMyWorldGridScrollView : GridScrollView<SelectMyWorldGridScrollCell, SelectMyWorldGridScrollData>
    {

    }
}
