/*
 * Stops PDF sharing for one gimmick in one room and parses the reply. The request carries only
 * room and gimmick name. The reply has a result string and a server time under __dat.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentSharePdfStopContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/share_pdf/stop";


        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentSharePdfStopResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentSharePdfStopResponse>(json);
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="gimmickName"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(int roomId, string gimmickName)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("room_id", roomId);
            requestData.AddField("gimmick_name", gimmickName);
            // Room and gimmick name are the only fields, as in the reset and status calls.
            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class GimmickContentSharePdfStopResponse : BaseResponse 
    {
        /// <summary>
        /// Filled only from a reply key spelled exactly __dat.
        /// </summary>
        public GimmickContentSharePdfStopData __dat;
    }

    //堅牢な表彰
    [System.Serializable] public class GimmickContentSharePdfStopData
    {
        public string result;
        /// <summary>
        /// A long, matching the start and status replies.
        /// </summary>
        public long serverTime;
    }
}
