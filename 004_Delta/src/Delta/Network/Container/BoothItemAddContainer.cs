namespace Delta.Network.Container
{
    using UnityEngine;

    public class BoothItemAddContainer
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "/booth/item/add";
        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static GetBoothItemAddResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GetBoothItemAddResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData()
        {
            // No item fields are added here, so only the constructor's common fields are sent.
            BaseRequestData data = new BaseRequestData();
            return data;
        }
    }

    [System.Serializable]
    public class GetBoothItemAddResponse : BaseResponse
    {
        /// <summary>
        /// レスポンス情報
        /// </summary>
        public BoothItemAddResourceData __dat;
    }

    /// <summary>
    /// result and serverTime are read again inside __dat, apart from those in __bas.
    /// </summary>
    [System.Serializable]
    public class BoothItemAddResourceData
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
        /// アイテムID
        /// </summary>
        public int item_id;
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
