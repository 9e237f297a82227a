/*
 * Builds an empty request for the video-monitor stop path and parses the reply into
 * GetMvMonitorStopResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MvMonitorStopContainer
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "/monitor/stop";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        public static GetMvMonitorStopResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<GetMvMonitorStopResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        public static BaseRequestData GetRequestData()
        {       
            // Like the other monitor control requests, it sends no fields.
            return new BaseRequestData();
        }
    }
}
