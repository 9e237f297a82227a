/*
 * Packs one action-log entry into request fields for URL and parses the reply as a bare
 * BaseResponse, so only the common response fields are read.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class LogKeyContainer : MonoBehaviour
    {
        //アクションログを送信する
        public const string URL = "action_log/send";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static BaseResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<BaseResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData( int event_id, string room_uuid, string action, string action_date )
        {
            // Each parameter is sent under its own name; action_date goes out as the caller's
            // string unchanged, so its format is set by the caller, not here.
            var data = new BaseRequestData();
            data.AddField( "event_id",      event_id );
            data.AddField( "room_uuid",     room_uuid );
            data.AddField( "action",        action );
            data.AddField( "action_date",   action_date );
            return data;
        }
    }
}
