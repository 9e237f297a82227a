/*
 * Starts PDF sharing for a gimmick and parses the reply. The class name says Play, but the path
 * ends in start. GetRequestData sends room, gimmick name and an integer share type. The reply
 * holds a result string and a server time.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentSharePdfPlayContainer : MonoBehaviour
    {
        /// <summary>
        /// The path segment is start rather than play, so search by start when tracing this call on
        /// the server side.
        /// </summary>
        public static string URL = "/gimmick_content/share_pdf/start";




        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentSharePdfPlayResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentSharePdfPlayResponse>(json);
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="gimmickName"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(int roomId,string gimmickName,int shareType)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("room_id", roomId);
            requestData.AddField("gimmick_name", gimmickName);
            // The share type is an int sent as given, and the status reply returns a field of the
            // same name.
            requestData.AddField("share_type", shareType);
            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class GimmickContentSharePdfPlayResponse : BaseResponse
    {
        public GimmickContentSharePdfPlayData __dat;
    }

    //堅牢な表彰
    [System.Serializable] public class GimmickContentSharePdfPlayData
    {
        public string result;
        /// <summary>
        /// Held in a long, as in the other share replies.
        /// </summary>
        public long serverTime;
    }
}
