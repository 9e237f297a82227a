/*
 * Hosts the inventory screen and its right-side page group; entering the page always opens the
 * ScrollList page in that group. The InventoryRightGroup member names double as the page names
 * that InventoryScrollPage and InventoryDetailPage pass to Open and GetPage, so renaming a member
 * changes which page they reach.
 */
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Asset_Bundle;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Inventory;
using Delta.Network.Master;
using Delta.Network.Receiver;
using Delta.Ui.Common;
using Delta.Ui.Consent;
using Delta.Ui.Hero;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Delta.Network.WebRequest.WebRequestManager;

namespace Delta.Ui.GameMenu
{
    public class InventoryPage : PageBase
    {
        [SerializeField, Tooltip("インベントリの右サイド")]
        private PageGroup rightGroup = default;
        private enum InvenotryButton
        {
            Sort, //大分類での並び替え
            Stall, //出店
            Max
        }        
        /// <summary>
        /// Names of the pages under rightGroup, turned into strings with ToString; None is the page
        /// opened when the inventory is empty.
        /// </summary>
        public enum InventoryRightGroup
        {
            ScrollList, //アイテムのスクロールビュー
            Detail, //詳細ページ
            None, //アイテムなし
            Max,
        }
        #region Private method

        /// <summary>
        /// ボタンの作成
        /// </summary>
        private void SetButton()
        {
        }
        #endregion
        #region PageControl

        protected override IEnumerator EnterAction()
        {
            this.rightGroup.Open(InventoryRightGroup.ScrollList.ToString());
            yield return null;
        }
        protected override IEnumerator LeaveAction()
        {
            bool isActive = this.gameObject.activeSelf;
            yield break;
        }
        #endregion
    }
    
}
