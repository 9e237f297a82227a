/*
 * Builds the PC login request from device data plus account credentials and parses the reply into
 * LoginPcResponse.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

/// <summary>
/// PC用ログイン処理
/// </summary>
namespace Delta.Network.Container
{
    public class LoginPcContainer
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "login_pc";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <returns></returns>
        public static LoginPcResponse GetResponse()
        {
            // Takes no argument and parses the JsonText currently held by the WebRequestManager
            // singleton, so it has to be called once the login reply is the text stored there.
            return JsonUtility.FromJson<LoginPcResponse>( SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData( string devicePassword, string deviceLocation, string mailAddress, string password )
        {
            var data = new BaseRequestData();
            // mailAddress is sent as account_name and password as account_password; the two device
            // fields match the other login variants.
            data.AddField( "device_password",   devicePassword );
            data.AddField( "device_location",   deviceLocation );
            data.AddField( "account_name",      mailAddress );
            data.AddField( "account_password",  password );

            return data;
        }
    }
}
