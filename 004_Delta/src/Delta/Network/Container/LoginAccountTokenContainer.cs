/*
 * Builds the request for logging in with a saved account token and parses the reply into
 * LoginAccountTokenResponse. Its payload is the same LoginData class the device-password login
 * uses, so both paths yield the same payload shape. The caller sends GetRequestData's fields to
 * URL and hands the returned JSON string to GetResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

/// <summary>
/// アカウントトークンでのログイン処理
/// </summary>
namespace Delta.Network.Container
{
    public class LoginAccountTokenContainer : MonoBehaviour
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "login_account_token";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static LoginAccountTokenResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<LoginAccountTokenResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData
        (
            string app_version,
            int device_platform,
            string device_uuid,
            string character_uuid,
            string device_location,
            string account_token
        )
        {
            // All six values go out under snake_case keys matching the parameter names;
            // device_platform is the only numeric field, added as an int.
            var data = new BaseRequestData();
            data.AddField( "app_version", app_version );
            data.AddField( "device_platform", device_platform );
            data.AddField( "device_uuid", device_uuid );
            data.AddField( "character_uuid", character_uuid );
            data.AddField( "device_location", device_location );
            data.AddField( "account_token", account_token );
            return data;
        }
    }
}
