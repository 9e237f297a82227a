/*
 * Requests one ranking, chosen by ranking_key within an event and room, and parses it into
 * MissionRankingGetResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MissionRankingGetContainer : MonoBehaviour
    {
        public const string URL = "mission/ranking/get";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static MissionRankingGetResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<MissionRankingGetResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData( int event_id, int room_id, string ranking_key )
        {
            // event_id and room_id scope the lookup and ranking_key picks the ranking; the create
            // request uses the same three keys.
            var data = new BaseRequestData();
            data.AddField( "event_id", event_id );
            data.AddField( "room_id", room_id );

            data.AddField( "ranking_key", ranking_key );

            return data;
        }
    }
}
