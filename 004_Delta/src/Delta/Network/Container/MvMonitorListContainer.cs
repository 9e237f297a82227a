/*
 * Requests the video-monitor list and parses it into GetMvMonitorListResponse; the request carries
 * no fields, and the path begins with a slash, unlike most endpoints in this folder.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MvMonitorListContainer
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "/monitor/list";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        public static GetMvMonitorListResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<GetMvMonitorListResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        public static BaseRequestData GetRequestData()
        {       
            return new BaseRequestData();
        }
    }
}
