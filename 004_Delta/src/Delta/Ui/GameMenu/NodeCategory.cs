/*
 * Serves as one entry in the item category list, backed by a toggle. SetInfo sets the toggle's
 * label to the localized master-data text for the category name. It also keeps the CategoryRecord
 * so toggle handlers can read categoryData.
 */
using Delta.Core.Utility;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Network.Master;
using UnityEngine;
using Delta.Core.Language;
using System;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アイテムカテゴリーリスト項目ノード
    /// </summary>
    public class NodeCategory : NodeBase
    {
        [SerializeField]
        private UiColliderToggleCallbacker toggleCallbacker;

        /// <summary>
        /// トグルボタンコールバッカーを取得
        /// </summary>
        public UiColliderToggleCallbacker Callbacker
        {
            get { return toggleCallbacker; }
            set { toggleCallbacker = value; }
        }

        /// <summary>
        /// カテゴリー情報取得
        /// </summary>
        public CategoryRecord categoryData { get; private set; }

        /// <summary>
        /// ノードの情報を登録
        /// </summary>
        /// <param name="itemCategory"></param>
        public void SetInfo(CategoryRecord itemCategory)
        {
            // The category name is looked up in the Master localization table rather than the UI
            // table.
            toggleCallbacker.SetText = ApplicationLanguage.Instance.Localiz.GetText(Localizer.Type.Master, itemCategory.name);
            categoryData = itemCategory;
        }
    }
}
