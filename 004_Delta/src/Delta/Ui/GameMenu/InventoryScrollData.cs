/*
 * Holds one row of the inventory grid: a master id, whether it stands for used or unused items,
 * and the items themselves. It also carries a selection callback, which OnClick calls with the
 * entry itself.
 */
using Delta.Network.Container;
using Delta.Network.Inventory;
using NORMEREL.ReuseScroll;
using System;
using System.Collections.Generic;

namespace Delta.Ui.GameMenu
{

    public class InventoryScrollData : GridScrollData
    {
        public Action<InventoryScrollData> selectFunc { get; set; }
        public uint mstid { get; set; }
        
        public string thumbnailPath = "";
        public string name = "";
        public bool used = false;

        public List<InventoryContainer.ItemBase> dataList = new List<InventoryContainer.ItemBase>();

        /// <summary>
        /// OnClickメソッド
        /// </summary>
        public void OnClick()
        {
            this.selectFunc?.Invoke(this);
        }
        public void SetData(InventoryCommonData commonData)
        {
            this.name = commonData.name;
            this.thumbnailPath = commonData.thumbnailName;
        }
        public int GetMstID()
        {
            // Used entries carry the id plus INVENTORY_USED_INCREASE_ID, so mstid 10000042 with
            // used set returns 42.
            if (!this.used) return (int)mstid;
            else return ((int)mstid - InventoryScrollPage.INVENTORY_USED_INCREASE_ID);
        }
    }
}
