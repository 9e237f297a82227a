namespace Delta.Network.Container
{
    using UnityEngine;
    public class BinaryInfoWorldContainer : MonoBehaviour
    {
        /// <summary>
        /// URL
        /// </summary>
        public static string URL = "binary/info/world";
        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static WorldResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<WorldResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(string binary_code)
        {
            BaseRequestData data = new BaseRequestData();
            data.AddField("binary_code", binary_code);
            return data;
        }
    }

    [System.Serializable]
    public class WorldResponse : BaseResponse
    {
        /// <summary>
        /// レスポンス情報
        /// </summary>
        public WorldData __dat;
    }

    [System.Serializable]
    public class WorldData
    {
        /// <summary>
        /// The key is "binaryInfo" even though the type is WorldInfo, because it has to match the
        /// server's JSON.
        /// </summary>
        public WorldInfo binaryInfo;
    }
    [System.Serializable]
    public class WorldInfo
    {
        /// <summary>
        /// アバターID
        /// </summary>
        public string binaryId;
        /// <summary>
        /// The field name is spelled "creater" to match the JSON key, and correcting the spelling
        /// would stop it from being filled.
        /// </summary>
        public CharacterData creater;
        /// <summary>
        /// アバターコード
        /// </summary>
        public string binaryCode;
        /// <summary>
        /// アバター名
        /// </summary>
        public string binaryName;
        /// <summary>
        /// アバター紹介文
        /// </summary>
        public string binaryProfile;
        /// <summary>
        /// A world carries a single hash, unlike the per-platform hashes on avatars.
        /// </summary>
        public string binaryHash;
        /// <summary>
        /// アバターパス
        /// </summary>
        public string binaryPath;
        /// <summary>
        /// 公開ステータス
        /// </summary>
        public int publicGrade;
        /// <summary>
        /// 公開開始日
        /// </summary>
        public string publicStarted;
        /// <summary>
        /// 公開終了日
        /// </summary>
        public string publicEnded;
        /// <summary>
        /// tradePrice is a string here, but an int in BinaryInfoContainer.BinaryInfo.
        /// </summary>
        public string tradePrice;
        public string tradeStarted;
        public string tradeEnded;
        /// <summary>
        /// 作成日時
        /// </summary>
        public string created;
        /// <summary>
        /// 編集日時
        /// </summary>
        public string modified;
    }
}
