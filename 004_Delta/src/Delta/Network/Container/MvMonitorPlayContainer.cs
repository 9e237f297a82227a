/*
 * Builds an empty request for the video-monitor play path and parses the reply into
 * GetMvMonitorPlayResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MvMonitorPlayContainer
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "/monitor/play";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        public static GetMvMonitorPlayResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<GetMvMonitorPlayResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        public static BaseRequestData GetRequestData()
        {       
            // Returns a new request with no fields; nothing in it identifies a monitor.
            return new BaseRequestData();
        }
    }
}
