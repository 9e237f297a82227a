/*
 * Shows an item icon in a tooltip list. SetInfo looks up the item in the inventory master and
 * clears the old icon. It then starts an asynchronous asset bundle load of the item's sprite, with
 * SetIcon as the completion callback. A click passes the item id to the selection callback.
 */
using Delta.Core.Asset_Bundle;
using Delta.Network.Master;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Sound;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ツールチップ用アイテムノード
    /// </summary>
    public class NodeItemTip : NodeBase
    {
        // アイテムアイコン
        [SerializeField]
        Image iconImage;
        // アイテム個数テキスト
        [SerializeField]
        Text countText;
        // ノードに割り当てられたコライダーモジュール。これで文字の色を変える
        [SerializeField]
        UiColliderNode uiCollider;
        // アイテムの情報
        int id;
        //NAMEの情報
        string iconName;
        //選択時のコールバック
        Action<int> selectFunc;

        /// <summary>
        /// 情報設定
        /// </summary>
        /// <param name="id">更新横マスターのアイテムIDを設定</param>
        public void SetInfo(int id, Action<int> selectAction)
        {
            this.id = id;
            selectFunc = selectAction;

            // The master record is used without a null check, so the id must exist in the
            // inventory master.
            var itemMasterRecord = Singleton<InventoryMasterManager>.Instance.GetItemMaster(id);
            // The image is hidden until the new sprite arrives, so a reused node never shows the
            // previous item's icon.
            SetIcon(null);
            iconName = itemMasterRecord.iconName;
            // The bundle name is requested in lower case, while iconName keeps the master's casing
            // for the check in SetIcon.
            SingletonMonoBehaviour<AssetBundleManager>.Instance.StartLoadAssetBundle<Sprite>(iconName.ToLower(), SetIcon);

            uiCollider.Initialize();
        }

        //アイコンセット
        void SetIcon(Sprite sprite)
        {
            // A null sprite, from the clear above or a failed load, leaves the image disabled.
            iconImage.enabled = sprite != null;
            if (!iconImage.enabled)
            {
                return;
            }

            // Results from an earlier request are ignored. If the node was set to item A and then
            // B, A's late sprite fails this name check and is dropped.
            if (!sprite.name.Equals(iconName))
            {
                return;
            }

            iconImage.sprite = sprite;
        }

        public override void OnClickNode()
{
    // Selection reports the stored master id, not the node's position.
    if (selectFunc != null)
    {
        selectFunc(id);
    }
}
    }
}
