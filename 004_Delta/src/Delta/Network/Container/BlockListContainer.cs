/*
 * Requests block/list with only the common fields from BaseRequestData, since the call takes no
 * arguments. The reply is parsed as CharacterListResponse.
 */
namespace Delta.Network.Container
{
    using UnityEngine;
    using Delta.Core.Utility;

    public class BlockListContainer : MonoBehaviour
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "block/list";
        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static CharacterListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<CharacterListResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData()
        {
            BaseRequestData data = new BaseRequestData();
            return data;
        }
    }
}
