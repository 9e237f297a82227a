/*
 * Uploads one PDF for a numbered content slot of a gimmick and parses the reply. GetRequestData
 * sends room, gimmick name and content number as fields, and sends the bytes as a pdf_file part
 * with the application/pdf type. GetResponse maps __dat straight onto GimmickContentUploadPdfInfo.
 */
using System;
using UnityEngine;


namespace Delta.Network.Container
{
    public class GimmickContentUploadPdfContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/upload/pdf";


        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentUploadPdfResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentUploadPdfResponse>(json);
        }

        /// <summary>
        /// リクエスト作成
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(int roomId,string gimmickName,int contentNum, byte[] bytes, string fileName)
        {
            var requestData = new BaseRequestData();
            requestData.AddField("room_id" , roomId);
            requestData.AddField("gimmick_name", gimmickName);
            requestData.AddField("content_number",contentNum);
            // The bytes are attached with no null check, the file name goes in as given with no
            // escaping, and the content type is set explicitly, unlike in the update form.
            requestData.AddBinaryData("pdf_file", bytes, fileName,"application/pdf");
            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class GimmickContentUploadPdfResponse : BaseResponse 
    {
        /// <summary>
        /// Typed as the info class itself, so roomId, contentNumber, gimmickName and path are read
        /// directly under __dat.
        /// </summary>
        public GimmickContentUploadPdfInfo __dat;
    }

    //堅牢な表彰
    [System.Serializable] public class GimmickContentUploadPdfData
    {
        public GimmickContentUploadPdfInfo info;
    }

    [System.Serializable] public class GimmickContentUploadPdfInfo
    {
        /// <summary>
        /// Because of these initializers, a reply that is missing a key leaves 0 or an empty string
        /// in place of that value.
        /// </summary>
        public int roomId = 0;
        public int contentNumber = 0;
        public string gimmickName = "";
        public string path = "";
    }
}
