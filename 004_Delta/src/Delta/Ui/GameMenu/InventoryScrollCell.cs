/*
 * Renders one inventory entry in the grid: a label with the name and item count, a click target
 * bound to the entry's OnClick, and an icon loaded asynchronously from an asset bundle.
 */
using Delta.Core.Asset_Bundle;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using NORMEREL.ReuseScroll;
using Delta.Network.Inventory;

namespace Delta.Ui.GameMenu
{
    public class InventoryScrollCell : GridScrollCell<InventoryScrollData>
    {
        [SerializeField]
        private UiColliderCallbacker button;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text infoText;

        public override void UpdateData(int _index, InventoryScrollData _data)
        {
            // For an entry named "Potion" holding 3 items this shows "Potion×3".
            infoText.text = $"{_data.name}×{_data.dataList.Count}";

            base.UpdateData(_index, _data);

            if(button)
            {
                this.button.Callback = _data.OnClick;
            }
            if (!string.IsNullOrEmpty(_data.thumbnailPath))
            {
                SingletonMonoBehaviour<AssetBundleManager>.Instance.StartLoadAssetBundle<Sprite>(_data.thumbnailPath, (sprite) =>
                {
                    if(sprite)
                    {
                        icon.sprite = sprite;
                    }
                },true, false);
            }
            else
            {
                // Clearing here stops a cell that showed another entry from keeping that entry's
                // icon.
                icon.sprite = null;
            }
        }
    }
}
