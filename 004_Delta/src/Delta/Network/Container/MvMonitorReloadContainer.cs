/*
 * Builds an empty request for the video-monitor reload path and parses the reply into
 * GetMvMonitorReloadResponse, whose payload holds one full monitor entry.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MvMonitorReloadContainer
    {
        /// <summary>
        /// APIのエンドポイント
        /// </summary>
        public const string URL = "/monitor/reload";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        public static GetMvMonitorReloadResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<GetMvMonitorReloadResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        public static BaseRequestData GetRequestData()
        {       
            // The request carries no fields.
            return new BaseRequestData();
        }
    }
}
