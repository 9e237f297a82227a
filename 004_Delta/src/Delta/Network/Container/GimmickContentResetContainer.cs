/*
 * Builds the form for resetting a gimmick's content and parses the reply. The request carries only
 * the room id and gimmick name. The reply comes back under __dat with an isReset flag, the echoed
 * room and name, a result string and a server time.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class GimmickContentResetContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/reset";


        /// <summary>
        /// 成功のレスポンス
        /// </summary>
        [System.Serializable] public class GimmickContentResetResponse : BaseResponse 
        {
            /// <summary>
            /// GimmickContentData is nested in this class, so it is a separate type from the
            /// GimmickContentData nested in GimmickContentUpdateContainer despite the shared name.
            /// </summary>
            public GimmickContentData __dat;
        }

        //堅牢な表彰
        [System.Serializable] public class GimmickContentData
        {
            public int roomId;
            public string gimmickName;
            public bool isReset;
            public string result;
            /// <summary>
            /// The sibling replies hold serverTime as a long, but here it is declared as a string,
            /// so code that reads it as a number can't be shared with them.
            /// </summary>
            public string serverTime;
        }


        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentResetResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentResetResponse>(json);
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
}
