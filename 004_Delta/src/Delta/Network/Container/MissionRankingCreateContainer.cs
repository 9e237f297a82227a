/*
 * Builds the request that creates a mission ranking for an event and room from a list of mission
 * keys, and parses the created ranking from the reply.
 */
using Delta.Network.WebRequest;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MissionRankingCreateContainer : MonoBehaviour
    {
        public const string URL = "mission/ranking/create";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static MissionRankingCreateResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<MissionRankingCreateResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(int event_id, int room_id, List<string> keyList, string ranking_key)
        {
            var data = new BaseRequestData();
            data.AddField("event_id", event_id);
            data.AddField("room_id", room_id);

            // Keys are joined with a comma after every entry, so ["a", "b"] becomes "a,b," and an
            // empty list sends ""; a null keyList throws in the loop.
            string key = "";
            foreach( string k in keyList )
            {
                key += k + ",";
            }
            data.AddField("keys", key);
            data.AddField("ranking_key", ranking_key);

            return data;
        }
    }
}
