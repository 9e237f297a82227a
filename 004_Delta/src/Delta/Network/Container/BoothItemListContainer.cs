namespace Delta.Network.Container
{
    using UnityEngine;

    public class BoothItemListContainer
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "/booth/item/list";
        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static GetBoothItemListResponse GetResponse(string json)
        {
            // When the reply has no "items" array, the items field is null rather than empty.
            return JsonUtility.FromJson<GetBoothItemListResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData()
        {
            // Only the common fields are sent, so the list covers whatever the server ties to the
            // caller.
            BaseRequestData data = new BaseRequestData();
            return data;
        }
    }

    [System.Serializable]
    public class GetBoothItemListResponse : BaseResponse
    {
        /// <summary>
        /// レスポンス情報
        /// </summary>
        public BoothItemListResourceData __dat;
    }

    [System.Serializable]
    public class BoothItemListResourceData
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
        /// アイテム情報
        /// </summary>
        public Item[] items;
    }

    /// <summary>
    /// The snake_case field names match the server's JSON keys, so they must not be renamed to
    /// camelCase.
    /// </summary>
    [System.Serializable]
    public class Item
    {
        /// <summary>
        /// イベントID
        /// </summary>
        public int event_id;
        /// <summary>
        /// ルームID
        /// </summary>
        public int room_id;
        /// <summary>
        /// アイテムID
        /// </summary>
        public int item_id;
        /// <summary>
        /// アダルトかどうか
        /// </summary>
        public int is_adult;
        /// <summary>
        /// ソート番号
        /// </summary>
        public int sort_no;
        /// <summary>
        /// 数量
        /// </summary>
        public int amount;
        /// <summary>
        /// アイテム画像URL
        /// </summary>
        public string item_image_url;
        /// <summary>
        /// アイテム画像ID
        /// </summary>
        public string item_image_id;
    }
}
