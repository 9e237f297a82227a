/*
 * Builds the request that updates a mission's points for an event and room and parses the reply
 * into MissionUpdateResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MissionUpdateContainer : MonoBehaviour
    {
        public const string URL = "mission/update";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static MissionUpdateResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<MissionUpdateResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData( int event_id, int room_id, string key, string sub_key, int tp, int point, int point_limit, int point_min_limit, int update_limit)
        {
            var data = new BaseRequestData();
            data.AddField( "event_id", event_id );
            data.AddField( "room_id", room_id );

            data.AddField( "key", key );
            data.AddField( "sub_key" , sub_key );
            // The tp parameter is sent under the key type.
            data.AddField( "type", tp );
            data.AddField( "point", point );
            // The three limit values go out exactly as passed; this code neither checks nor
            // applies them, so a point_min_limit above point_limit, or negative values, reach the
            // server unchanged.
            data.AddField( "point_limit", point_limit );
            data.AddField( "point_min_limit", point_min_limit );
            data.AddField( "update_limit", update_limit );

            return data;
        }
    }
}
