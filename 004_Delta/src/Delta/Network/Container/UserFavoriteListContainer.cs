/*
 * Lists favorite characters from user_favorite/list. The reply is parsed into the nested
 * FavoriteListResponse, whose __dat holds a CharacterData array.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class UserFavoriteListContainer : MonoBehaviour
    {
        /// <summary>
        /// えらんだキャラクターのお気に入りリスト
        /// </summary>
        public const string URL = "user_favorite/list";

        public static FavoriteListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<FavoriteListResponse>(json);
        }

        public static BaseRequestData GetRequestData(string targetCharacterUuid = null)
        {
            BaseRequestData requestData = new BaseRequestData();

            // A null uuid, the default, leaves the field out entirely. An empty string is still
            // sent as an empty value.
            if (targetCharacterUuid != null)
            {
                requestData.AddField("target_character_uuid", targetCharacterUuid);
            }

            return requestData;
        }

        [System.Serializable]
        public class FavoriteListResponse : BaseResponse
        {
            public FavoriteListData __dat;
        }

        [System.Serializable]
        public class FavoriteListData
        {
            public CharacterData[] favoriteCharacterList;
        }
    }
}
