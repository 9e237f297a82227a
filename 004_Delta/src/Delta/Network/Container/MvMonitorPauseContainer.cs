/*
 * Builds an empty request for the video-monitor pause path and parses the reply into
 * GetMvMonitorPauseResponse, which carries status and timing.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MvMonitorPauseContainer
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "/monitor/pause";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        public static GetMvMonitorPauseResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<GetMvMonitorPauseResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        public static BaseRequestData GetRequestData()
        {       
            // No monitor identifier is added, so the request has no fields at all.
            return new BaseRequestData();
        }
    }
}
