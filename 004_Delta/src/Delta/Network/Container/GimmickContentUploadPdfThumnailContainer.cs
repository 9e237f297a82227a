/*
 * Uploads one thumbnail image for a PDF content slot and parses the reply. GetRequestData sends
 * room, gimmick name, content number and thumbnail number as fields, plus the image bytes. The
 * reply gives the stored path, a result string and a server time.
 */
using System;
using UnityEngine;


namespace Delta.Network.Container
{
    public class GimmickContentUploadPdfThumnailContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/upload/pdf/thumbnail";


        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentUploadPdfThumnailResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentUploadPdfThumnailResponse>(json);
        }

        /// <summary>
        /// リクエスト作成
        /// </summary>
        /// <param name="texByte"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(int roomId,string gimmickName,int contentNum,int thumbnailNum, byte[] texByte)
        {
            var requestData = new BaseRequestData();
            requestData.AddField("room_id" , roomId);
            requestData.AddField("gimmick_name", gimmickName);
            requestData.AddField("content_number",contentNum);
            // The content number and thumbnail number go out as separate integer fields.
            requestData.AddField("thumbnail_number", thumbnailNum);
            // Uses the two-argument AddBinaryData, so neither a file name nor a content type is
            // given here, unlike the PDF upload.
            requestData.AddBinaryData("binary_file",texByte );
            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class GimmickContentUploadPdfThumnailResponse : BaseResponse 
    {
        public GimmickContentUploadPdfThumnailInfo __dat;
    }

    /// <summary>
    /// The reply type for __dat in this file.
    /// </summary>
    [System.Serializable] public class GimmickContentUploadPdfThumnailInfo
    {
        public long serverTime;
        public string path = "";
        /// <summary>
        /// Initializers leave empty strings rather than null when the reply lacks path or result.
        /// </summary>
        public string result="";
    }
}
