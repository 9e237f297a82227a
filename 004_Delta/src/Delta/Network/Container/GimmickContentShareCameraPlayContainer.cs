/*
 * Starts a shared camera feed for a gimmick and parses the reply. GetRequestData sends the room
 * and gimmick along with resolution, flip and source type as integers. The status reply type in
 * GimmickContentShareCameraStatusContainer has fields for the same four settings, so the two must
 * agree on what each value means.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentShareCameraPlayContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/share_camera/play";




        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentShareCameraPlayResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentShareCameraPlayResponse>(json);
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="gimmickName"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(int roomId,string gimmickName,int cameraWidth,int cameraHeight, int cameraFlip, int sourceType)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("room_id", roomId);
            requestData.AddField("gimmick_name", gimmickName);
            // The parameters are named camera*, but they are sent under resolution_* keys; only
            // the key names go on the wire.
            requestData.AddField("resolution_width", cameraWidth);
            requestData.AddField("resolution_height", cameraHeight);
            // Flip and source type are passed as raw ints, and this code attaches no meaning or
            // range to them.
            requestData.AddField("camera_flip", cameraFlip);
            requestData.AddField("source_type", sourceType);
            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class GimmickContentShareCameraPlayResponse : BaseResponse
    {
        public GimmickContentShareCameraPlayData __dat;
    }

    //堅牢な表彰
    [System.Serializable] public class GimmickContentShareCameraPlayData
    {
        public string result;
        /// <summary>
        /// The reply holds only a result string and a long server time.
        /// </summary>
        public long serverTime;
    }
}
