/*
 * Builds an empty request for the video-monitor status path and parses the reply into
 * GetMvMonitorStatusResponse, which carries playback timing.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MvMonitorStatusContainer
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "/monitor/status";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        public static GetMvMonitorStatusResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<GetMvMonitorStatusResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        public static BaseRequestData GetRequestData()
        {       
            // No fields are added to the request.
            return new BaseRequestData();
        }
    }
}
