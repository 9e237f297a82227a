/*
 * Builds the device-password login request and parses its JSON reply into LoginResponse; the
 * caller sends GetRequestData's result to URL and passes the returned text to GetResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

/// <summary>
/// ログイン処理
/// </summary>
namespace Delta.Network.Container
{
    public class LoginContainer : MonoBehaviour
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "login";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static LoginResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<LoginResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData( string device_password, string device_location )
        {
            // Only the device password and location are sent; unlike the PC, social and web-token
            // logins, no account credential goes with this request.
            var data = new BaseRequestData();
            data.AddField( "device_password", device_password );
            data.AddField( "device_location", device_location );
            return data;
        }
    }
}
