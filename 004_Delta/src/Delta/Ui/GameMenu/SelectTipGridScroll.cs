/*
 * Defines a grid list of tips in which each entry is an integer tip ID and an Action<int> handler.
 * On each bind the cell passes just those two values to a NodeItemTip.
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
    public class SelectTipGridScrollCell : GridScrollCell<SelectTipGridScrollData>
    {
        /// <summary>
        /// ノード部分のReferenceObject
        /// </summary>
        [SerializeField]
        private NodeItemTip node;

        /// <summary>
        /// 更新
        /// </summary>
        public override void UpdateData(int _index, SelectTipGridScrollData _data)
        {
            // Stores the index and data before the node is filled.
            base.UpdateData(_index, _data);

            // Only the ID and the handler reach the node, and the handler receives the tip ID
            // rather than the data object.
            this.node.SetInfo(_data.id, _data.selectFunc);
        }
    }

    /// <summary>
    /// データの実装
    /// </summary>
    public class SelectTipGridScrollData : GridScrollData
    {
        /// <summary>
        /// Tip　ID
        /// </summary>
        public int id;

        /// <summary>
        /// 選択時
        /// </summary>
        public System.Action<int> selectFunc;
    }

    /// <summary>
    /// ScrollViewの実装
    /// </summary>
    public class SelectTipGridScrollView : GridScrollView<SelectTipGridScrollCell, SelectTipGridScrollData>
    {

    }
}
