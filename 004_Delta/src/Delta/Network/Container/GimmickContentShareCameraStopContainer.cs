/*
 * Stops the shared camera feed of one gimmick in one room and parses the reply. The request
 * carries only room and gimmick name. The reply gives just a result string and a server time.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentShareCameraStopContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/share_camera/stop";




        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentShareCameraStopResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentShareCameraStopResponse>(json);
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="gimmickName"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(int roomId,string gimmickName)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("room_id", roomId);
            requestData.AddField("gimmick_name", gimmickName);
            // The form has no camera settings; only room and gimmick name identify the feed.
            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class GimmickContentShareCameraStopResponse : BaseResponse
    {
        /// <summary>
        /// Read from a reply key spelled exactly __dat.
        /// </summary>
        public GimmickContentShareCameraStopData __dat;
    }

    //堅牢な表彰
    [System.Serializable] public class GimmickContentShareCameraStopData
    {
        public string result;
        /// <summary>
        /// A long, matching the other share replies.
        /// </summary>
        public long serverTime;
    }
}
