/*
 * Describes the block/release call. The form adds target_character_uuid beside the character_uuid
 * that the BaseRequestData constructor fills from UserInfoManager. The reply is parsed as a plain
 * BaseResponse.
 */
namespace Delta.Network.Container
{
    using UnityEngine;
    using Delta.Core.Utility;

    public class BlockReleaseContainer : MonoBehaviour
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "block/release";
        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static BaseResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<BaseResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(string target_character_uuid)
        {
            BaseRequestData data = new BaseRequestData();
            data.AddField("target_character_uuid", target_character_uuid);
            return data;
        }
    }
}
