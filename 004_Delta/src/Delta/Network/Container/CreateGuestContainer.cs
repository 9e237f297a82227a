/*
 * Describes the account/create_guest call. The form adds device_uuid to the common fields. The
 * reply's __dat returns a mail, password, character UUID and access token.
 */
namespace Delta.Network.Container
{
    using UnityEngine;

    public class CreateGuestContainer : MonoBehaviour
    {
        //URL
        public const string URL = "account/create_guest";

        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static CreateGuestResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<CreateGuestResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(string device_uuid)
        {
            BaseRequestData data = new BaseRequestData();

            // The constructor has already added device_uuid from UserInfoManager, or an empty
            // string when it is null. The form therefore holds two device_uuid entries, and this
            // one comes second.
            data.AddField("device_uuid", device_uuid);
            return data;
        }
    }

    [System.Serializable]
    public class CreateGuestResponse : BaseResponse
    {
        public CreateGuestData __dat;
    }

    [System.Serializable]
    public class CreateGuestData
    {
        /// <summary>
        /// メール
        /// </summary>
        public string mail;
        /// <summary>
        /// パスワード
        /// </summary>
        public string password;
        /// <summary>
        /// キャラクターUUID
        /// </summary>
        public string characterUuid;
        /// <summary>
        /// アクセストークン
        /// </summary>
        public string accessToken;
    }
}
