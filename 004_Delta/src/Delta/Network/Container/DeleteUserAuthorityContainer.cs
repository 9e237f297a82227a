/*
 * Holds the endpoint path, request form and reply parser for the room user delete call, plus an
 * error code constant for callers to compare against. No Request method is defined here.
 */
using UnityEngine;

using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class DeleteUserAuthorityContainer
    {
        /// <summary>
        /// はみ出し参加したユーザーを変更できない
        /// </summary>
        public const int ERROR_WORLD_NOT_SAME_JOIN = -25014;

        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "room/edit/user_internal/delete";

        /// <summary>
        /// レスポンス取得
        /// </summary>
        public static BaseResponse GetResponse(string json)
        {
            // Parsed as a plain BaseResponse.
            return JsonUtility.FromJson<BaseResponse>(json);
        }

        /// <summary>
        /// リクエストデータを取得
        /// </summary>
        public static BaseRequestData GetRequestData(string room_id, string target_character_uuid)
        {
            BaseRequestData data = new BaseRequestData();
            // Both values are sent as given, so each request names one room and one target
            // character.
            data.AddField("room_id", room_id);
            data.AddField("target_character_uuid", target_character_uuid);
            return data;
        }
    }
}
