/*
 * Asks whether one gimmick in one room is permitted and parses the answer. GetRequestData
 * identifies the gimmick by room id and name. GetResponse maps the reply onto
 * GimmickContentPermissionResponse, which is declared at namespace level rather than nested, so
 * other code names it without the container prefix.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentPermissionContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/permission";




        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentPermissionResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentPermissionResponse>(json);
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
            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class GimmickContentPermissionResponse : BaseResponse
    {
        public GimmickContentPermissionData __dat;
    }

    //堅牢な表彰
    [System.Serializable] public class GimmickContentPermissionData
    {
        public string result;
        /// <summary>
        /// Held in a long, which is wider than int, for the server's time value.
        /// </summary>
        public long serverTime;
        public int roomId;
        public string gimmickName;
        /// <summary>
        /// Filled from a JSON boolean; when the reply has no isPermission key it stays at the
        /// default of false.
        /// </summary>
        public bool isPermission;
    }
}
