/*
 * Describes the account/create call. GetRequestData sends the device platform, password and
 * location. GetResponse parses a reply whose __dat gives the new character's UUID and ID with an
 * access token and an access key. The BaseRequestData constructor still adds character_uuid and
 * account_token, and leaves them empty when UserInfoManager.Instance is null.
 */
namespace Delta.Network.Container
{
    using UnityEngine;

    public class CreateAccountContainer : MonoBehaviour
    {
        //--Json定義--//
        //リザルト規定
        [System.Serializable]
        public class CreateAccountResponse : BaseResponse
        {
            public CreateAccountData __dat;
        }
        [System.Serializable]
        public class CreateAccountData
        {
            /// <summary>
            /// キャラクターのUUID
            /// </summary>
            public string characterUuid = "";

            /// <summary>
            /// アクセストークン（一時的な利用キー）
            /// </summary>
            public string accessToken = "";

            /// <summary>
            /// キャラクターのID
            /// </summary>
            public string characterId = "";

            /// <summary>
            /// アクセスキー（永続的な利用キー）
            /// </summary>
            public string accessKey = "";
        }
        //--Json定義--//
        //URL
        public const string URL = "account/create";

        /// <summary>
        /// JSONをパース
        /// </summary>
        public static CreateAccountResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<CreateAccountResponse>(json);
        }

        public static BaseRequestData GetRequestData(int device_platform, string device_password, string device_location)
        {
            BaseRequestData data = new BaseRequestData();

            // device_platform is also added by the constructor from DeviceTypeManager, so the form
            // holds it twice, with this value second.
            data.AddField("device_platform", device_platform);
            data.AddField("device_password", device_password);
            data.AddField("device_location", device_location);
            return data;
        }
    }
}
