/*
 * Removes a character from favorites through user_favorite/delete. The uuid is sent as
 * target_character_uuid, and the reply is read only as a BaseResponse with no payload.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class UserFavoriteDeleteContainer : MonoBehaviour
    {
        public const string URL = "user_favorite/delete";

        public static BaseResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<BaseResponse>(json);
        }

        public static BaseRequestData GetRequestData(string friend_character_uuid)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("target_character_uuid", friend_character_uuid);

            return requestData;
        }
    }
}
