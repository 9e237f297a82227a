namespace Delta.Network.Container
{
    using Delta.Avatar;
    using Delta.Core.Utility;
    using Delta.Device;
    using Delta.Core.Language;
    using UnityEngine;
    /// <summary>
    /// BaseContainer
    /// </summary>
    [System.Serializable]
    public class BaseContainer
    {
        /// <summary>
        /// リザルト
        /// </summary>
        public string result;
        /// <summary>
        /// サーバー時間
        /// </summary>
        public long serverTime;
        /// <summary>
        /// 圧縮
        /// </summary>
        public int compress;
        /// <summary>
        /// 暗号化
        /// </summary>
        public int encrypt;
        /// <summary>
        /// メンテナンス中
        /// </summary>
        public int isMaintenance;
        /// <summary>
        /// メンテナンス中
        /// </summary>
        public int maintenanceStartTime;
        /// <summary>
        /// メンテナンス中
        /// </summary>
        public int maintenanceEndTime;
        /// <summary>
        /// メンテナンス中
        /// </summary>
        public string maintenanceStartDate;
        /// <summary>
        /// メンテナンス中
        /// </summary>
        public string maintenanceEndDate;
        /// <summary>
        /// インベントリ追加
        /// </summary>
        public InventoryContainer.InventoryData addInventoryList;
        /// <summary>
        /// インベントリ削除
        /// </summary>
        public InventoryContainer.InventoryData removeInventoryList;
        /// <summary>
        /// インベントリ更新
        /// </summary>
        public InventoryContainer.InventoryData updateInventoryList;
    }
}
