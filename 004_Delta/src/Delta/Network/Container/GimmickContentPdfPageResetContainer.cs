/*
 * Builds the form for resetting a gimmick's PDF page and parses the reply. GetRequestData carries
 * only the room and gimmick name, with no page number. GetResponse reads the reply into nested
 * types whose fields match those of the registration reply.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentPdfPageResetContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/pdf_page/reset";


        /// <summary>
        /// 成功のレスポンス
        /// </summary>
        [System.Serializable] public class GimmickContentPdfPageResetResponse : BaseResponse 
        {
            /// <summary>
            /// Read from a reply key spelled exactly __dat.
            /// </summary>
            public GimmickContentPdfPageResetData __dat;
        }

        //堅牢な表彰
        [System.Serializable] public class GimmickContentPdfPageResetData
        {
            public int roomId;
            public string gimmickName;
            public int page_number;
            /// <summary>
            /// JsonUtility matches these by exact name, so the reply has to mix camel-case and
            /// snake-case keys as written here.
            /// </summary>
            public int bank_id;
        }


        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentPdfPageResetResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentPdfPageResetResponse>(json);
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
            // The form has no page field; room and gimmick name alone identify the target.
            requestData.AddField("gimmick_name", gimmickName);
            return requestData;
        }
    }
}
