/*
 * Reads the PDF sharing state of one gimmick in one room. The request is room and gimmick name.
 * The reply echoes both and adds a status, the share type chosen at start, and the uuid of the
 * sharing character.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentSharePdfStatusContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/share_pdf/status";


        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentSharePdfStatusResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentSharePdfStatusResponse>(json);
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
            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class GimmickContentSharePdfStatusResponse : BaseResponse 
    {
        public GimmickContentSharePdfStatusData __dat;
    }

    //堅牢な表彰
    [System.Serializable] public class GimmickContentSharePdfStatusData
    {
        public int roomId;
        public string gimmickName;
        /// <summary>
        /// The status is an int, and this code defines no values for it.
        /// </summary>
        public int status;
        /// <summary>
        /// The server sends this in camel case as shareType, while the start request used the key
        /// share_type.
        /// </summary>
        public int shareType;
        public string shareCharacterUuid;
        public string result;
        /// <summary>
        /// A long, like the serverTime of the other share replies.
        /// </summary>
        public long serverTime;
    }
}
