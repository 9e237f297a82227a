/*
 * Builds the form for the PDF page registration call and parses its reply. A caller passes room,
 * gimmick name, page number and page scale to GetRequestData, sends that form to URL, and hands
 * the reply text to GetResponse, which fills the nested types with JsonUtility. Every member is
 * static, so no instance of the MonoBehaviour is used by this code.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentPdfPageRegistContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/pdf_page/regist";


        /// <summary>
        /// 成功のレスポンス
        /// </summary>
        [System.Serializable] public class GimmickContentPdfPageRegistResponse : BaseResponse 
        {
            /// <summary>
            /// JsonUtility fills this only from a reply key spelled exactly __dat.
            /// </summary>
            public GimmickContentPdfPageRegistData __dat;
        }

        //堅牢な表彰
        [System.Serializable] public class GimmickContentPdfPageRegistData
        {
            public int roomId;
            public string gimmickName;
            /// <summary>
            /// Keys are matched by exact name, so the reply must spell page_number and bank_id in
            /// snake case while roomId and gimmickName stay camel case.
            /// </summary>
            public int page_number;
            public int bank_id;
        }


        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentPdfPageRegistResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentPdfPageRegistResponse>(json);
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="gimmickName"></param>
        /// <param name="pageNum"></param>
        /// <param name="pageScale"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(int roomId, string gimmickName, int pageNum, string pageScale)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("room_id", roomId);
            requestData.AddField("gimmick_name", gimmickName);
            requestData.AddField("page_number", pageNum);
            // The page scale goes out as a string, unlike the integer page number, so its text
            // format is chosen by the caller.
            requestData.AddField("page_scale", pageScale);
            return requestData;
        }
    }
}
