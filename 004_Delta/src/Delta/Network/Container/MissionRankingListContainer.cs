/*
 * Requests the rankings for an event and room and parses the reply into
 * MissionRankingListResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MissionRankingListContainer : MonoBehaviour
    {
        public const string URL = "mission/ranking/list";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static MissionRankingListResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<MissionRankingListResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData( int event_id, int room_id )
        {
            // Only the event and room IDs are sent, with no ranking_key, unlike the get and create
            // requests.
            var data = new BaseRequestData();
            data.AddField( "event_id", event_id );
            data.AddField( "room_id", room_id );

            return data;
        }
    }
}
