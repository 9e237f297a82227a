/*
 * Builds the social-account login request and parses its reply into LoginSocialResponse.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

/// <summary>
/// ソーシャルアカウントでのログイン情報取得
/// </summary>
namespace Delta.Network.Container
{
    public class LoginSocialConainer
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "login_social";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <returns></returns>
        public static LoginSocialResponse GetResponse()
        {
            // Parses the JsonText held by the WebRequestManager singleton instead of a passed
            // string, so it must run after this login's reply is the stored text.
            return JsonUtility.FromJson<LoginSocialResponse>( SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData( string devicePassword, string deviceLocation, string socialType, string socialId )
        {
            var data = new BaseRequestData();
            // social_type and social_id are sent as the given strings; their values are not
            // checked here.
            data.AddField( "device_password",   devicePassword );
            data.AddField( "device_location",   deviceLocation );
            data.AddField( "social_type",       socialType );
            data.AddField( "social_id",         socialId );

            return data;
        }
    }
}
