/*
 * Asks for the shared camera state of one gimmick in one room and parses it. The request is just
 * room and gimmick name. The reply echoes both and adds a status, the resolution, flip and source
 * type set at play time, and the uuid of the sharing character.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentShareCameraStatusContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/share_camera/status";


        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentShareCameraStatusResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentShareCameraStatusResponse>(json);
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
    [System.Serializable] public class GimmickContentShareCameraStatusResponse : BaseResponse 
    {
        public GimmickContentShareCameraStatusData __dat;
    }

    //堅牢な表彰
    [System.Serializable] public class GimmickContentShareCameraStatusData
    {
        public int roomId;
        public string gimmickName;
        /// <summary>
        /// The status is an int, and no values are defined for it in this code.
        /// </summary>
        public int status;
        public int resolutionWidth;
        public int resolutionHeight;
        public int cameraFlip;
        /// <summary>
        /// These use the camel-case names resolutionWidth, cameraFlip and so on, while the play
        /// request sends resolution_width, camera_flip and so on; JsonUtility needs the reply keys
        /// spelled exactly like these fields.
        /// </summary>
        public int sourceType;
        public string shareCharacterUuid;
        public string result;
        /// <summary>
        /// Held in a long, as in the play and stop replies.
        /// </summary>
        public long serverTime;
    }
}
