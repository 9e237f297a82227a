/*
 * Builds the web-token login request and parses its reply into LoginWebTokenResponse.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

/// <summary>
/// Webトークンでのログイン情報取得
/// </summary>
namespace Delta.Network.Container
{
    public class LoginWebTokenContainer
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "login_web_token";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <returns></returns>
        public static LoginWebTokenResponse GetResponse()
        {
            // Reads the WebRequestManager singleton's current JsonText, so the result is this
            // login's reply only if it is called after that reply has been stored.
            return JsonUtility.FromJson<LoginWebTokenResponse>( SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData( string devicePassword, string deviceLocation, string webToken )
        {
            var data = new BaseRequestData();
            // The web token is sent as web_token alongside the same device_password and
            // device_location fields the other logins send.
            data.AddField( "device_password",   devicePassword );
            data.AddField( "device_location",   deviceLocation );
            data.AddField( "web_token",         webToken );

            return data;
        }
    }
}
