/*
 * Requests the resource list for one room monitor and parses the reply into
 * GetMonitorListResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MonitorListContainer : MonoBehaviour
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "room/monitor/list";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        public static GetMonitorListResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<GetMonitorListResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        public static BaseRequestData GetRequestData( int monitorid )
        {
            var data = new BaseRequestData();
            // The request key is snake_case mst_room_monitor_id, while each resource row in the
            // reply uses the field name mstRoomMonitorId.
            data.AddField( "mst_room_monitor_id", monitorid );

            return data;
        }
    }
}
