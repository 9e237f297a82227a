/*
 * Holds the room/edit/user_internal/create call. GetRequestData adds the room and the target
 * character to the common fields that BaseRequestData puts in. GetResponse parses the reply as a
 * plain BaseResponse, so the outcome is read only from __bas and __err.
 */
namespace Delta.Network.Container
{
    using UnityEngine;
    using Delta.Core.Utility;
    public class AddUserAuthorityContainer
    {
        // ワールド未参加
        public const int ERROR_WORLD_NOT_SAME_JOIN = -25014;

        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "room/edit/user_internal/create";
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
        public static BaseRequestData GetRequestData(string room_id, string target_character_uuid)
        {
            BaseRequestData data = new BaseRequestData();
            data.AddField("room_id", room_id);
            data.AddField("target_character_uuid", target_character_uuid);
            return data;
        }
    }
}
